// Stand-in for the eBay feedback site, which can't be reached from here. It listens on
// 127.0.0.1 at the port given on the command line and answers the viewer's requests for
// ViewFeedback&userid=U&items=N&page=P, sent to it as a proxy, with a page rendered from the
// members and ratings in feedback.txt beside it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FeedbackSite
{
	public class Program
	{
		public static void Main(string[] args)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, Convert.ToInt32(args[0]));
			listener.Start();
			Console.WriteLine("Feedback site listening on " + listener.LocalEndpoint);
			Serve(listener);
		}

		/// <summary>
		/// Answers every connection the listener accepts, each on a pool thread.
		/// </summary>
		public static void Serve(TcpListener listener)
		{
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				ThreadPool.QueueUserWorkItem(Answer, client);
			}
		}

		private static void Answer(object state)
		{
			using (TcpClient client = (TcpClient)state)
			{
				NetworkStream stream = client.GetStream();
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				// The request line carries the whole address, as a proxy is sent it.
				string requestLine = reader.ReadLine();
				while (!string.IsNullOrEmpty(reader.ReadLine())) { }
				Dictionary<string, string> query = new Dictionary<string, string>();
				string target = requestLine.Split(' ')[1];
				if (target.IndexOf('?') != -1)
				{
					foreach (string pair in target.Substring(target.IndexOf('?') + 1).Split('&'))
					{
						string[] parts = pair.Split(new char[] { '=' }, 2);
						query[parts[0].ToLower()] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
					}
				}
				string userId;
				string items;
				string page;
				query.TryGetValue("userid", out userId);
				query.TryGetValue("items", out items);
				query.TryGetValue("page", out page);
				byte[] body = Encoding.UTF8.GetBytes(RenderPage(userId ?? "", ToNumber(items, 25), ToNumber(page, 1)));
				byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: "
					+ body.Length + "\r\nConnection: close\r\n\r\n");
				stream.Write(head, 0, head.Length);
				stream.Write(body, 0, body.Length);
			}
		}

		private static int ToNumber(string value, int fallback)
		{
			int number;
			return int.TryParse(value, out number) && number > 0 ? number : fallback;
		}

		/// <summary>
		/// Page P of N items lists ratings (P-1)*N+1 to P*N of the member. A member the data file
		/// does not hold gets a page with neither the member block nor the feedback block.
		/// </summary>
		public static string RenderPage(string userId, int items, int page)
		{
			string[] member = null;
			List<string[]> ratings = new List<string[]>();
			foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "feedback.txt")))
			{
				string[] fields = line.Split('\t');
				if (fields[0] == "member")
				{
					if (member != null) break;
					if (fields[1].Equals(userId, StringComparison.OrdinalIgnoreCase)) member = fields;
				}
				else if (fields[0] == "rating" && member != null)
				{
					ratings.Add(fields);
				}
			}
			StringBuilder html = new StringBuilder();
			html.Append("<html>\r\n<head><title>eBay Feedback Profile</title></head>\r\n<body>\r\n");
			if (member == null)
			{
				html.Append("<p>The user ID you entered (" + WebUtility.HtmlEncode(userId) + ") is not a registered member.</p>\r\n</body>\r\n</html>\r\n");
				return html.ToString();
			}
			int pages = Math.Max(1, (ratings.Count + items - 1) / items);
			// member: id, score, positive percent, member since, location, bid retractions,
			// members who left a positive, members who left a negative
			html.Append("<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\" bgcolor=\"#ffffff\" width=\"100%\">\r\n");
			html.Append("<tr><td>Feedback Score:</td><td>" + member[2] + "</td></tr>\r\n");
			html.Append("<tr><td>Positive Feedback:</td><td>" + member[3] + "</td></tr>\r\n");
			html.Append("<tr><td>Members who left a positive:</td><td>" + member[7] + "</td></tr>\r\n");
			html.Append("<tr><td>Members who left a negative:</td><td>" + member[8] + "</td></tr>\r\n");
			html.Append("<tr><td colspan=\"2\">Bid Retractions (Past 6 months): " + member[6] + "</td></tr>\r\n");
			html.Append("<tr><td colspan=\"2\">Member since: " + member[4] + "&nbsp;&nbsp;Location: " + WebUtility.HtmlEncode(member[5]) + "</td></tr>\r\n");
			html.Append("<tr><td colspan=\"2\"><form action=\"/ws/eBayISAPI.dll\" method=\"get\">Find a member: <input type=\"text\" name=\"userid\" size=\"12\"><input type=\"submit\" value=\"Go\"></form></td></tr>\r\n</table>\r\n<br>\r\n");
			html.Append("<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">\r\n<tr>\r\n");
			html.Append("<td bgcolor=\"#ccccff\" colspan=\"10\">Page " + page + " of " + pages + "</td>\r\n</tr>\r\n");
			html.Append("<tr><td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td><td>Comment</td><td>From</td><td>Role</td><td>&nbsp;</td><td>Date / Time</td><td>Item #</td><td>&nbsp;</td></tr>\r\n");
			// rating: rating, comment, rater's id, Buyer or Seller, age in days, time of day, item
			// number, reply
			for (int i = (page - 1) * items; i < Math.Min(page * items, ratings.Count); i++)
			{
				string[] rating = ratings[i];
				DateTime date = DateTime.Today.AddDays(-Convert.ToInt32(rating[5])).Add(TimeSpan.Parse(rating[6], CultureInfo.InvariantCulture));
				html.Append("<tr>\r\n\t<td><img src=\"http://pics.ebaystatic.com/aw/pics/icon/icon" + rating[1].Substring(0, 3) + "_16x16.gif\" width=\"16\" height=\"16\" alt=\"" + rating[1] + "\"></td>");
				html.Append("<td>&nbsp;</td><td>&nbsp;</td><td>" + WebUtility.HtmlEncode(rating[2]) + "</td>");
				html.Append("<td><a href=\"/ws/eBayISAPI.dll?ViewFeedback&amp;userid=" + rating[3] + "\">" + rating[3] + "</a> (12)</td>");
				html.Append("<td>" + rating[4] + "</td><td>&nbsp;</td><td>" + date.ToString("MMM-dd-yy HH:mm", new CultureInfo("en-US")) + "</td>");
				html.Append("<td>" + rating[7] + "</td><td>&nbsp;</td>\r\n</tr>\r\n");
				if (rating.Length > 8 && rating[8] != "")
				{
					html.Append("<tr><td colspan=\"10\"><b>Reply</b>: " + WebUtility.HtmlEncode(rating[8]) + "</td></tr>\r\n");
				}
			}
			html.Append("</table>\r\n</body>\r\n</html>\r\n");
			return html.ToString();
		}
	}
}
