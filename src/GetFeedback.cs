using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace eBayFeedbackViewer
{
	/// <summary>
	/// Downloads a member's feedback pages asynchronously and parses each page into the member's
	/// FeedbackCollection. All state is static, so one download run at a time shares the
	/// pending-request count.
	/// </summary>
	public class GetFeedback
	{
		#region Variables

		/// <summary>
		/// Class used to store pending async results, and member info
		/// </summary>
		private class aSyncResultState
		{
			private WebRequest _Request;
			public WebRequest Request
			{
				get { return _Request; }
			}
			
			private MemberItem _MemberItem;
			public MemberItem MemberItem
			{
				get { return _MemberItem; }
			}
			public aSyncResultState(WebRequest inRequest, MemberItem inMemberItem)
			{
				_Request = inRequest;
				_MemberItem = inMemberItem;
			}
		}
		
		/// <summary>
		/// Counts pages requested but not yet parsed. Incremented before each BeginGetResponse and
		/// decremented when a page is parsed or fails, both atomically, as the pages are read on
		/// pool threads. When it reaches zero, the totals are counted and the member is marked
		/// Ready. Each new download starts it afresh, so an unknown member in an earlier download
		/// does not hold up the next.
		/// </summary>
		private static int _PendingRequests = 0;

		#endregion

		public static void StartRequest(MemberItem Member)
		{
			Global.MainForm.statusBar1.Text = "Starting Feedback Download. Please Wait...";
			// The feedback list is cleared before page 1 is requested, because later pages append
			// to it.
			Member.Feedback.Clear();
			_PendingRequests = 0;
			StartRequest(Member, 1);
		}

		private static void StartRequest(MemberItem Member, int PageIndex)
		{
			try
			{
				// The connection limit is applied on every request, so a changed MaxConnections
				// setting takes effect on the next download.
				if (ServicePointManager.DefaultConnectionLimit != Global.Settings.AppSettings.MaxConnections)
				{
					ServicePointManager.DefaultConnectionLimit = Global.Settings.AppSettings.MaxConnections;
				}
				Uri targetUri = new Uri(GetMemberAddress(Member, PageIndex));
				WebRequest request = WebRequest.Create(targetUri);
				request.Credentials = CredentialCache.DefaultCredentials;
				request.PreAuthenticate = true;
				// Proxy credentials are set only when the target address actually goes through the
				// proxy.
				if (!request.Proxy.IsBypassed(request.RequestUri))
				{
					request.Proxy.Credentials = request.Credentials;
				}
				Member.Feedback.Status = FeedbackCollection.CollectionStatus.Loading;
				System.Threading.Thread.Sleep(100);
				// The state object carries both the request, which EndGetResponse needs, and the
				// member, which the callback fills.
				// Counted before it is sent, so a quick reply can't bring the count to zero while
				// a page is still to come.
				System.Threading.Interlocked.Increment(ref _PendingRequests);
				request.BeginGetResponse(new AsyncCallback(RespCallback), new aSyncResultState(request, Member));
			}
			catch (Exception ex)
			{
				Global.ShowErrorMsg(new Exception("Method StartRequest has failed.", ex));
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread. ReadResult and everything it calls therefore execute off
		/// the UI thread.
		/// </summary>
		private static void RespCallback(IAsyncResult Result)
		{
			StreamReader streamReader = null;
			try
			{
				aSyncResultState myState = (aSyncResultState)Result.AsyncState;
				// The body is always decoded as UTF-8 whatever the response header says.
				streamReader = new StreamReader(myState.Request.EndGetResponse(Result).GetResponseStream(), System.Text.Encoding.UTF8);
				ReadResult(streamReader.ReadToEnd(), myState.MemberItem);
			}
			catch (Exception ex)
			{
				Global.ShowErrorMsg(new Exception("Method RespCallback failed.", ex));
				// A page that could not be read counts as done as well, so the download still
				// finishes with the pages that came.
				if (System.Threading.Interlocked.Decrement(ref _PendingRequests) == 0)
				{
					MemberItem member = ((aSyncResultState)Result.AsyncState).MemberItem;
					ShowStatus("Finished: " + member.Feedback.Count.ToString() + " Feedbacks loaded.");
					member.CountFeedback();
					member.Feedback.Status = FeedbackCollection.CollectionStatus.Ready;
					Global.MainForm.ApplyMemberItem(member);
				}
			}
			finally
			{
				if (streamReader != null)
					streamReader.Close();
			}
		}

		private static string GetMemberAddress(MemberItem Member)
		{ 
			return GetMemberAddress(Member, 1);
		}

		/// <summary>
		/// Builds MemberURL + user id + "&amp;items=N&amp;page=P". With the default of 200 per
		/// page, page 3 ends in "&amp;items=200&amp;page=3".
		/// </summary>
		private static string GetMemberAddress(MemberItem Member, int PageIndex)
		{
			StringBuilder outString = new StringBuilder();
			outString.Append(Global.MemberURL);
			outString.Append(Member.UserID);
			outString.Append("&items=");
			outString.Append(Global.Settings.AppSettings.FeedbackPerPage.ToString());
			outString.Append("&page=");
			outString.Append(PageIndex.ToString());
			return outString.ToString();
		}

		private static void ReadResult(string ResultString, MemberItem Member)
		{
			// Score, location and join date are read only from the first response that arrives
			// while the member is still empty. ReadMemberInfo then sets IsEmpty to false.
			if (Member.IsEmpty)
			{
				ReadMemberInfo(ResultString, Member);
			}
			string startToken = "<table width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\">\r\n<tr>\r\n<td bgcolor";
			string endToken = "</table>";
			int start;
			int end;
			string result = "";
			start = ResultString.IndexOf(startToken);
			if (start == -1)
			{
				ShowStatus("Error: Unable to load feedback for user: " + Member.UserID);
				return;
			}
			// end holds a length measured from start, so the Substring below keeps the text from
			// the start token through the first "</table>" after it.
			end = (ResultString.IndexOf(endToken, start) - start);
			ResultString = ResultString.Substring(start, end + endToken.Length);
			// Tabs and line breaks are stripped so that text comparisons in the XPath queries,
			// such as "= 'From'", match the cell text exactly.
			ResultString = ResultString.Replace("\t", "");
			ResultString = ResultString.Replace("\r\n", "");

			Sgml.SgmlReader sgml = new Sgml.SgmlReader();
			XmlDocument doc = new XmlDocument();

			try
			{
				sgml.InputStream = new StringReader(ResultString);
				doc.LoadXml(sgml.ReadOuterXml());
				sgml.Close();
				sgml = null;

				// A "From" header cell, naming who left each rating, means the page lists feedback
				// this member received. Without one, the page is feedback the member left.
				FeedbackCollection.ActionType action = GetNodeValue(doc.FirstChild, "//td[. = 'From']").Equals(string.Empty) ? 
					FeedbackCollection.ActionType.Left : FeedbackCollection.ActionType.Received;
				result = GetNodeValue(doc.FirstChild , "//td[contains(.,'Page')]");
				// The page label is split on spaces, and index 1 is taken as the current page and
				// index 3 as the last. For "Page 1 of 4", pages 2 to 4 are requested.
				string[] pages = result.Split(" ".ToCharArray());
				// Only page 1 requests the rest, so each remaining page is fetched exactly once
				// per run.
				if (pages[1].Equals("1") && !pages[1].Equals(pages[3]))
					for (int i = 2; i <= Convert.ToInt32(pages[3]); i++)
						StartRequest(Member, i);
				
				// The query matches rows with a 16-pixel icon, which are ratings, and the cells
				// around a bold "Reply", which are replies. Document order puts each reply right
				// after its rating.
				// Pages are parsed on several pool threads at once, so each page's ratings and
				// replies go into the list together.
				lock (Member.Feedback.SyncRoot)
				foreach (XmlNode node in doc.SelectNodes("//tr[td/img/@width='16'] | //b[. = 'Reply']/..")) 
				{
					if (node.LocalName.Equals("td")) 
					{
						// A reply is attached to the most recently added item, which relies on the
						// reply following its rating in document order.
						FeedbackItem newItem = Member.Feedback[Member.Feedback.Count - 1];
						newItem.Reply = GetNodeValue(node, ".");
					}
					else 
					{
						FeedbackItem newItem = new FeedbackItem();
						newItem.Comment = GetNodeValue(node, "td[4]");
						newItem.Date = GetDateFromString(GetNodeValue(node, "td[8]"));
						newItem.ActionType = action;
						// A row with no cell containing "Buyer" is counted as from a seller.
						newItem.FromType = GetNodeValue(node, "td[contains(., 'Buyer')]").Equals(string.Empty) ? 
							FeedbackCollection.FromType.Seller : FeedbackCollection.FromType.Buyer;
						string imageValue = GetNodeValue(node,".//img[@width='16']/@src");
						// The rating comes from the icon's file name. If no name matches,
						// RatingType keeps its default.
						if (imageValue.IndexOf("iconPos") != -1) {
							newItem.RatingType = FeedbackCollection.RatingType.Positive;
						}
						if (imageValue.IndexOf("iconNeg") != -1) {
							newItem.RatingType = FeedbackCollection.RatingType.Negative;
						}
						if (imageValue.IndexOf("iconNeu") != -1) {
							newItem.RatingType = FeedbackCollection.RatingType.Neutral;
						}
						newItem.ItemNumber = GetNodeValue(node, "td[last()-1]");
						newItem.MemberID = GetNodeValue(node, ".//a");
						newItem.Reply = "";
						Member.Feedback.Add(newItem);
					}
				}

				ShowStatus("Loaded feedback: " + GetPercentageComplete(Member.Feedback.Count, pages[3]) + "% complete.");

				doc.RemoveAll();
				doc = null;
			}
			catch (Exception ex)
			{
				Global.ShowErrorMsg(new Exception("Method ReadResult Failed.", ex));
			}
			// A page that throws counts as done too. Only an unknown member, which returns above,
			// leaves the count above zero until the next download starts it afresh.
			int pending = System.Threading.Interlocked.Decrement(ref _PendingRequests);

			if (pending == 0)
			{
				ShowStatus("Finished: " + Member.Feedback.Count.ToString() + " Feedbacks loaded.");
				Member.CountFeedback();
				Member.Feedback.Status = FeedbackCollection.CollectionStatus.Ready;
				
				Global.MainForm.ApplyMemberItem(Member);
			}
		}

		/// <summary>
		/// Sets the status bar text on the UI thread, as the pages are read on pool threads.
		/// </summary>
		private static void ShowStatus(string Text)
		{
			Global.MainForm.statusBar1.BeginInvoke(new System.Windows.Forms.MethodInvoker(delegate { Global.MainForm.statusBar1.Text = Text; }));
		}

		private static string GetPercentageComplete(int loaded, string maxPage)
		{
			// The percentage is loaded / (pages × per page). For example, 450 loaded out of 3
			// pages at 200 each gives 75.
			int total = Convert.ToInt16(maxPage) * Global.Settings.AppSettings.FeedbackPerPage;
			float percentage = (float)loaded / (float)total * 100;
			string percentageString = percentage.ToString();
			// A leading zero is added below 10, and the string is cut to 5 characters, so 7.5
			// shows as "07.5" and 33.33333 shows as "33.33".
			if (percentage < 10) { percentageString = "0" + percentageString; }
			if (percentageString.Length > 5) { percentageString = percentageString.Substring(0, 5); }
			return percentageString;
		}

		private static DateTime GetDateFromString(string dateString)
		{
			//EX) "May-18-05 21:54"
			//MMM-dd-yy HH:mm
			DateTime parsed = DateTime.Now;
			string format = "MMM-dd-yy HH:mm";

			// On a parse failure the date becomes DateTime.MinValue, so the rating falls outside
			// every recent period and counts only toward all time.
			try { parsed = DateTime.ParseExact(dateString, format, new System.Globalization.CultureInfo("en-US")); }
			catch (Exception) { return new DateTime(); }

			return parsed;
		}

		private static void ReadMemberInfo(string ResultString, MemberItem Member)
		{
			string startToken = "<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\" bgcolor=\"#ffffff\" width=\"100%\">";
			string endToken = "</form>";
			int start;
			int end;
			string result = "";
			start = ResultString.IndexOf(startToken);
			if (start == -1)
			{
				return;
			}
			end = (ResultString.IndexOf(endToken, start)-start);
			ResultString = ResultString.Substring(start, end + endToken.Length);
			ResultString = ResultString.Replace("\t", "");
			ResultString = ResultString.Replace("\r\n", "");

			Sgml.SgmlReader sgml = new Sgml.SgmlReader();
			XmlDocument doc = new XmlDocument();

			try
			{
				sgml.InputStream = new StringReader(ResultString);
				doc.LoadXml(sgml.ReadOuterXml());
				sgml.Close();
				sgml = null;

				Member.BidRetractions = GetNodeValue(doc.FirstChild , ("//td[contains(.,'Retraction')][last()]"));
				Member.FeedbackScore = GetNodeValue(doc.FirstChild, "//td[contains(.,'Score:')][last()]/following-sibling::td");
				Member.FeedbackPercent = GetNodeValue(doc.FirstChild, "//td[contains(.,'Feedback:')][last()]/following-sibling::td");
				result = GetNodeValue(doc.FirstChild , "//td[contains(.,'Location')][last()]");
				// The join date is taken as the 9 characters two places after the first colon,
				// such as "May-18-05".
				Member.MemberSince = result.Substring(result.IndexOf (":") + 2 , 9);
				// The location is everything from two places after the last colon.
				Member.Location = result.Substring(result.LastIndexOf (":") + 2);
				Member.NegativeCount = GetNodeValue(doc.FirstChild, "//td[contains(.,'negative:')][last()]/following-sibling::td");
				Member.PostiveCount = GetNodeValue(doc.FirstChild, "//td[contains(.,'positive:')][last()]/following-sibling::td");

				doc.RemoveAll();
				doc = null;
				Global.MainForm.ApplyMemberItem(Member);
			}
			catch (Exception ex)
			{
				Global.ShowErrorMsg(new Exception("Method ReadMemberInfo Failed.",ex));
			}
			// This is set even when parsing failed, so member info is not retried on the other
			// pages.
			Member.IsEmpty = false;
		}

		/// <summary>
		/// Returns "" when nothing matches or the node is neither an attribute nor an element.
		/// Callers use "" to mean absent.
		/// </summary>
		private static string GetNodeValue(XmlNode Node, string XPath)
		{
			XmlNode outNode = Node.SelectSingleNode(XPath);
			if (outNode == null)
			{ return string.Empty; }
			switch (outNode.NodeType)
			{
				case XmlNodeType.Attribute:
					return outNode.Value;
				case XmlNodeType.Element:
					return outNode.InnerText;
				default:
					return string.Empty;
			}
		}
	}
}
