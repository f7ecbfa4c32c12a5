/*
 * Drives the one shared main window through Ui, as a user would: clicks and selections run on its
 * UI thread, downloads come from the local feedback site, and the results are read from the tree,
 * list, status bar and Global.Settings. Load clicks Get Feedback and polls until the member's
 * ratings are ready and drawn, so the checks after it see finished data. Every test works on the
 * same window and settings, and Ui turns off parallel runs for them. A test that changes shared
 * state (the proxy, MaxListItems, the sorter, Global's cached fields, the settings file) puts it
 * back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace eBayFeedbackViewer.Tests
{
	public class JobTests
	{
		/// <summary>
		/// Each access looks the control up again by its private field name through Ui.Get.
		/// </summary>
		private static frmMain Form { get { return Ui.Form; } }
		private static ComboBox Names { get { return Ui.Get<ComboBox>(Form, "ddlUserName"); } }
		private static TreeView Tree { get { return Ui.Get<TreeView>(Form, "tvMembers"); } }
		private static ListView List { get { return Ui.Get<ListView>(Form, "lvDetails"); } }

		/// <summary>
		/// Returns once the click is handled on the UI thread; the download itself goes on
		/// afterwards, so callers must wait for its result.
		/// </summary>
		private static void ClickGetFeedback(string name)
		{
			Ui.Run(() =>
			{
				Names.Text = name;
				Ui.Get<Button>(Form, "butGetFeedback").PerformClick();
			});
		}

		/// <summary>
		/// Gets the member's feedback as a user does and waits until the tree shows it ready.
		/// </summary>
		private static MemberItem Load(string name)
		{
			ClickGetFeedback(name);
			// Ready alone is not enough: the root node must carry this member's name, and the
			// first period's first child needs its Tag, so the tree has been rebuilt for this
			// download.
			Assert.True(Ui.WaitFor(() => Global.Settings.AppSettings.Members[name].Feedback.Status == FeedbackCollection.CollectionStatus.Ready
				&& Tree.Nodes.Count > 0 && Tree.Nodes[0].Text.StartsWith(name + " (") && Tree.Nodes[0].Nodes[1].Nodes[0].Tag != null));
			return Global.Settings.AppSettings.Members[name];
		}

		/// <summary>
		/// Periods 0 to 3 are Last Month, Last 6 Months, Last 12 Months and All Time; child 1 is
		/// Sellers, 2 Positive and 3 Neutral. A child of -1 returns the period node itself.
		/// </summary>
		private static TreeNode Node(int period, int child = -1)
		{
			TreeNode node = Tree.Nodes[0].Nodes[1].Nodes[period];
			return child < 0 ? node : node.Nodes[child];
		}

		/// <summary>
		/// Texts of one column, row by row in the order the list shows them.
		/// </summary>
		private static string[] Column(int column)
		{
			return List.Items.Cast<ListViewItem>().Select(item => item.SubItems[column].Text).ToArray();
		}

		[Fact]
		public void StartShowsTheTitledWindowWithTheSavedSettings()
		{
			// A file with known bounds and two members; the new window must show these values and
			// put the member added last in the combo box.
			Settings saved = new Settings();
			saved.MainFormSettings.Left = 10;
			saved.MainFormSettings.Top = 20;
			saved.MainFormSettings.Width = 700;
			saved.MainFormSettings.Height = 400;
			saved.MainFormSettings.TreeViewWidth = 260;
			saved.MainFormSettings.ColumnWidths.Add(150);
			foreach (string name in new[] { "oldestmember", "newestmember" })
			{
				MemberItem member = new MemberItem();
				member.UserID = name;
				saved.AppSettings.Members.Add(member);
			}
			saved.Save();
			// Clearing Global's cached settings and window makes Global.MainForm build both again
			// from the saved file. Afterwards the running settings and the shared window are put
			// back, and the file is deleted so later tests start from the defaults.
			FieldInfo settings = typeof(Global).GetField("_Settings", BindingFlags.NonPublic | BindingFlags.Static);
			FieldInfo mainForm = typeof(Global).GetField("_MainForm", BindingFlags.NonPublic | BindingFlags.Static);
			object running = settings.GetValue(null);
			try
			{
				// The program starts anew: its settings and main window are made again.
				settings.SetValue(null, null);
				mainForm.SetValue(null, null);
				string shown = Ui.Run(() =>
				{
					frmMain form = Global.MainForm;
					form.Show();
					string facts = string.Join("|", form.Text, form.Width, form.Height, Ui.Get<TreeView>(form, "tvMembers").Width,
						Ui.Get<ListView>(form, "lvDetails").Columns[0].Width, Ui.Get<ComboBox>(form, "ddlUserName").Text,
						Ui.Get<ComboBox>(form, "ddlUserName").Items.Count, form.Menu.MenuItems[0].Text);
					form.Dispose();
					return facts;
				});
				Assert.Equal("eBay Feedback Viewer|700|400|260|150|newestmember|2|File", shown);
			}
			finally
			{
				settings.SetValue(null, running);
				mainForm.SetValue(null, Form);
				File.Delete(Ui.SettingsPath);
			}
		}

		[Fact]
		public void GetFeedbackReadsEveryPageOfTheMember()
		{
			int members = Global.Settings.AppSettings.Members.Count;
			// An empty name must not add a member.
			ClickGetFeedback("");
			Assert.Equal(members, Global.Settings.AppSettings.Members.Count);

			// With FeedbackPerPage at 4, the 11 ratings need three pages, 4 + 4 + 3, and all of
			// them must arrive.
			MemberItem member = Load("oakbarrel");
			Assert.Equal(new[] { "150", "98.7%", "May-18-05", "United States", "Bid Retractions (Past 6 months): 0", "148", "2" },
				new[] { member.FeedbackScore, member.FeedbackPercent, member.MemberSince, member.Location, member.BidRetractions, member.PostiveCount, member.NegativeCount });
			Assert.Equal(11, member.Feedback.Count);
			FeedbackItem newest = member.Feedback[0];
			Assert.Equal("Fast shipping, great seller|quickbuyer|Buyer|Received|Positive|4452201001|", string.Join("|", newest.Comment, newest.MemberID,
				newest.FromType, newest.ActionType, newest.RatingType, newest.ItemNumber, newest.Reply));
			// The site dates this rating 2 days back at 21:54, and it must come back as the same
			// moment.
			Assert.Equal(DateTime.Today.AddDays(-2).AddHours(21).AddMinutes(54), newest.Date);
			FeedbackItem negative = member.Feedback[2];
			Assert.Equal(FeedbackCollection.RatingType.Negative, negative.RatingType);
			Assert.Equal("Reply: Tracking shows it was delivered", negative.Reply);
			Assert.Equal(FeedbackCollection.FromType.Seller, member.Feedback[3].FromType);
			Assert.Equal(FeedbackCollection.RatingType.Neutral, member.Feedback[4].RatingType);

			// Buyers, Sellers, Positive, Neutral and Negative of each period
			Assert.Equal("3 1 3 0 1|5 2 5 1 1|7 2 6 1 2|8 3 7 2 2", string.Join("|", member.RecentRating.Select(r =>
				string.Join(" ", r.Buyers, r.Sellers, r.Positive, r.Neutral, r.Negative))));
			// The root shows the name with the positive percent in parentheses.
			Assert.Equal("oakbarrel (98.7%)", Ui.Run(() => Tree.Nodes[0].Text));
			Assert.Equal("Overall Score: 150", Ui.Run(() => Tree.Nodes[0].Nodes[0].Nodes[0].Text));
			Assert.Equal("Last Month|Last 6 Months|Last 12 Months|All Time", Ui.Run(() => string.Join("|", Tree.Nodes[0].Nodes[1].Nodes.Cast<TreeNode>().Select(n => n.Text))));
			Assert.Equal("Positive: 7|Neutral: 2", Ui.Run(() => Node(3, 2).Text + "|" + Node(3, 3).Text));
			// The last month's ratings are listed, with the date on a 24-hour clock.
			Assert.Equal(4, Ui.Run(() => List.Items.Count));
			// Column 6 holds the date as yyyy-MM-dd HH:mm.
			Assert.Contains(DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd") + " 21:54", Ui.Run(() => Column(6)));
		}

		[Fact]
		public void GetFeedbackReportsAnUnknownNameOrAnUnreachableSiteAndStillFinishes()
		{
			// The site answers an unknown name with a page that has no member block; after the
			// error, the next download must still work.
			ClickGetFeedback("nosuchmember");
			Assert.True(Ui.WaitFor(() => Form.statusBar1.Text == "Error: Unable to load feedback for user: nosuchmember"));
			Assert.Equal(3, Load("fernleaf").Feedback.Count);

			// Starting and stopping a listener leaves a free loopback port with nothing on it, so
			// every request through this proxy fails to connect.
			TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			closed.Stop();
			IWebProxy site = WebRequest.DefaultWebProxy;
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port);
			try
			{
				// The failed request opens a message box, which is answered No.
				AnswerMessageBox(DialogResult.No, () => ClickGetFeedback("oakbarrel"));
				// The failed page still counts as done, so the download finishes with no ratings.
				Assert.True(Ui.WaitFor(() => Global.Settings.AppSettings.Members["oakbarrel"].Feedback.Status == FeedbackCollection.CollectionStatus.Ready
					&& Tree.Nodes[0].Text == "oakbarrel ()" && Node(3, 2).Text == "Positive: 0"));
			}
			finally
			{
				WebRequest.DefaultWebProxy = site;
			}
		}

		[Fact]
		public void BrowseListsTheSelectedRatings()
		{
			Load("oakbarrel");
			// Selecting All Time lists all 11 ratings, and the status bar names the filter.
			Ui.Run(() => Tree.SelectedNode = Node(3));
			Assert.Equal(11, Ui.Run(() => List.Items.Count));
			Assert.Equal("Total Feedback: (11) - Showing All Records", Ui.Run(() => Form.statusBar1.Text));

			// Last 6 Months, Positive: all five rows must be Positive.
			Ui.Run(() => Tree.SelectedNode = Node(1, 2));
			Assert.Equal(new[] { "Positive", "Positive", "Positive", "Positive", "Positive" }, Ui.Run(() => Column(5)));
			Assert.Equal("Total Feedback: (11) - Showing Last 6 Months of type Positive", Ui.Run(() => Form.statusBar1.Text));

			Ui.Run(() => Tree.SelectedNode = Node(2, 1));
			Assert.Equal(new[] { "Seller", "Seller" }, Ui.Run(() => Column(3)));
			Assert.Equal("Total Feedback: (11) - Showing Last 12 Months from Sellers", Ui.Run(() => Form.statusBar1.Text));
		}

		[Fact]
		public void BrowseStopsAtMaxListItems()
		{
			Load("oakbarrel");
			// The settings are shared; 5000 is restored afterwards, which is well above the 11
			// ratings, so later tests see full lists.
			Global.Settings.AppSettings.MaxListItems = 3;
			try
			{
				Ui.Run(() => Tree.SelectedNode = Node(3));
				Assert.Equal(3, Ui.Run(() => List.Items.Count));
				Assert.EndsWith("Showing All Records - (max. 3 listed)", Ui.Run(() => Form.statusBar1.Text));
			}
			finally
			{
				Global.Settings.AppSettings.MaxListItems = 5000;
			}
		}

		[Fact]
		public void SortOrdersByTheClickedColumnAndASecondClickReverses()
		{
			Load("oakbarrel");
			// Without a sorter, the first click starts a fresh ascending sort. The site lists
			// quickbuyer first, so quickbuyer leading after the click would mean nothing was
			// sorted.
			Ui.Run(() => { List.ListViewItemSorter = null; Tree.SelectedNode = Node(3); });
			try
			{
				// Calls the list's own column-click handler, as a click on header 2 would.
				Ui.Run(() => Ui.Call(typeof(ListView), List, "OnColumnClick", new ColumnClickEventArgs(2)));
				string[] ascending = Ui.Run(() => Column(2));
				Assert.Equal(ascending.OrderBy(s => s, StringComparer.CurrentCulture).ToArray(), ascending);
				Assert.NotEqual("quickbuyer", ascending[0]);

				Ui.Run(() => Ui.Call(typeof(ListView), List, "OnColumnClick", new ColumnClickEventArgs(2)));
				Assert.Equal(ascending.Reverse().ToArray(), Ui.Run(() => Column(2)));
			}
			finally
			{
				Ui.Run(() => List.ListViewItemSorter = null);
			}
		}

		[Fact]
		public void SaveAsCsvWritesTheHeaderAndTheListedRows()
		{
			Load("oakbarrel");
			// A unique name, so runs never collide; the file is deleted once read.
			string path = Path.Combine(Path.GetTempPath(), "feedback-" + Guid.NewGuid() + ".csv");
			SaveFileDialog dialog = Ui.Get<SaveFileDialog>(Form, "saveFileDialog1");
			Ui.Run(() =>
			{
				// The Save dialog is modal, so PerformClick does not return until it closes. The
				// timer set here fills in the file name and presses Save from inside the dialog.
				Ui.Answer(open =>
				{
					if (open.Text != dialog.Title) return false;
					Ui.Get<ComboBox>(dialog, "fileNameComboBox").Text = path;
					Ui.Call(typeof(FileDialog), dialog, "OnClickOpenSaveButton", null, EventArgs.Empty);
					return true;
				});
				Ui.Get<MenuItem>(Form, "menuItem3").PerformClick();
			});
			string[] lines = File.ReadAllLines(path);
			File.Delete(path);
			// After Load the list shows the last month's 4 ratings, so there are 5 lines with the
			// header. The comma in the comment is written as a space, which keeps each row at
			// eight fields.
			Assert.Equal("Comment,Reply,User ID,From,Action,Rating,Date,Item Number", lines[0]);
			Assert.Equal(5, lines.Length);
			Assert.Contains(lines, line => line.StartsWith("Fast shipping  great seller,,quickbuyer,Buyer,Received,Positive,"));
		}

		[Fact]
		public void HistoryShowsTheStoredDetailsOfThePickedName()
		{
			Load("fernleaf");
			Load("oakbarrel");
			// Picking the earlier name redraws the tree with that member's stored details.
			Ui.Run(() => Names.SelectedIndex = Names.Items.IndexOf("fernleaf"));
			Assert.Equal("fernleaf (100%)", Ui.Run(() => Tree.Nodes[0].Text));
			Assert.Equal("Location: Canada", Ui.Run(() => Tree.Nodes[0].Nodes[0].Nodes[3].Text));
		}

		/// <summary>
		/// Does what opens a message box and answers it; returns the message.
		/// </summary>
		private static string AnswerMessageBox(DialogResult answer, Action opening)
		{
			// The timer starts inside the same UI call before opening runs, so it fires while the
			// modal box waits. It finds the box by its type name and reads the text from a private
			// field.
			string message = null;
			Ui.Run(() =>
			{
				Ui.Answer(open =>
				{
					if (!open.GetType().Name.Equals("MessageBoxForm")) return false;
					message = Ui.Get<string>(open, "msgbox_text");
					open.DialogResult = answer;
					return true;
				});
				opening();
			});
			return message;
		}

		private static string ClearHistory(DialogResult answer)
		{
			return AnswerMessageBox(answer, () => Ui.Get<Button>(Form, "butClear").PerformClick());
		}

		[Fact]
		public void ClearHistoryEmptiesEverythingOnlyAfterYes()
		{
			// No must leave the members, the combo box and the tree as they were; Yes must empty
			// all of them and blank the name.
			Load("fernleaf");
			int members = Global.Settings.AppSettings.Members.Count;
			Assert.Equal("Are you sure you want to delete all history?", ClearHistory(DialogResult.No));
			Assert.Equal(members, Global.Settings.AppSettings.Members.Count);
			Assert.Equal(members, Ui.Run(() => Names.Items.Count));
			Assert.Equal(1, Ui.Run(() => Tree.Nodes.Count));

			ClearHistory(DialogResult.Yes);
			Assert.Empty(Global.Settings.AppSettings.Members);
			Assert.Equal("0 0 0 ", Ui.Run(() => Names.Items.Count + " " + Tree.Nodes.Count + " " + List.Items.Count + " " + Names.Text));
		}

		[Fact]
		public void ExitSavesWindowStateBoundsWidthsAndHistory()
		{
			Ui.Run(() =>
			{
				// Without a window manager only a window not yet shown keeps the state it is given.
				frmMain hidden = new frmMain();
				hidden.WindowState = FormWindowState.Maximized;
				Ui.Call(typeof(frmMain), hidden, "frmMain_Closed", hidden, EventArgs.Empty);
			});
			Assert.Equal(FormWindowState.Maximized, Global.Settings.MainFormSettings.WindowState);

			Ui.Run(() =>
			{
				frmMain hidden = new frmMain();
				hidden.WindowState = FormWindowState.Minimized;
				Ui.Call(typeof(frmMain), hidden, "frmMain_Closed", hidden, EventArgs.Empty);
				// The shown window is moved, resized and has its tree and column widths changed;
				// closing it must save those values and a Normal state.
				frmMain shown = new frmMain();
				shown.Show();
				shown.SetBounds(30, 40, 640, 480);
				Ui.Get<TreeView>(shown, "tvMembers").Width = 200;
				Ui.Get<ListView>(shown, "lvDetails").Columns[1].Width = 90;
				shown.Close();
			});
			Settings.MainFormSettingsBase saved = Global.Settings.MainFormSettings;
			Assert.Equal(FormWindowState.Normal, saved.WindowState);
			Assert.Equal("30 40 640 480 200 90", string.Join(" ", saved.Left, saved.Top, saved.Width, saved.Height, saved.TreeViewWidth, saved.ColumnWidths[1]));

			MemberItem member = new MemberItem();
			member.UserID = "lastlooked";
			Global.Settings.AppSettings.Members.Add(member);
			// A round trip through the file must keep the bounds, the widths and the member names
			// in order.
			Assert.True(Global.Settings.Save());
			Settings loaded = new Settings();
			Assert.True(loaded.Load());
			File.Delete(Ui.SettingsPath);
			Assert.Equal("30 40 640 480 200 90", string.Join(" ", loaded.MainFormSettings.Left, loaded.MainFormSettings.Top, loaded.MainFormSettings.Width,
				loaded.MainFormSettings.Height, loaded.MainFormSettings.TreeViewWidth, loaded.MainFormSettings.ColumnWidths[1]));
			Assert.Equal(Global.Settings.AppSettings.Members.Cast<MemberItem>().Select(m => m.UserID), loaded.AppSettings.Members.Cast<MemberItem>().Select(m => m.UserID));
		}

		[Fact]
		public void AnUnreadableSettingsFileIsReportedAndNoGoesOnWithTheDefaults()
		{
			Settings settings = new Settings();
			// Text that is not XML makes Load fail. The box is answered No, so the program goes
			// on: Load returns false, the width keeps its default of -1, and the window stays
			// visible.
			File.WriteAllText(Ui.SettingsPath, "not a settings file");
			bool loaded = true;
			string message = AnswerMessageBox(DialogResult.No, () => loaded = settings.Load());
			File.Delete(Ui.SettingsPath);
			Assert.False(loaded);
			Assert.StartsWith("Run time error:\r\n\r\nError Message:\r\nMethod 'Settings.Load' failed.\r\nThere is an error in XML document", message);
			Assert.EndsWith("Would you like to quit the application?", message);
			Assert.Equal(-1, settings.MainFormSettings.Width);
			Assert.True(Ui.Run(() => Form.Visible));
		}

		[Fact]
		public void UpdateLauncherRunsMsiexecOnThePathWithoutItsQuotesAndExits()
		{
			// The program is started under mono. Its argument reaches it as /u="/tmp/new
			// setup.msi", and the printed command must quote the path just once. The 30-second
			// wait keeps a hung process from blocking the run.
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(Global).Assembly.Location + "\" \"/u=\\\"/tmp/new setup.msi\\\"\"");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			using (Process program = Process.Start(start))
			{
				string output = program.StandardOutput.ReadToEnd();
				Assert.True(program.WaitForExit(30000));
				Assert.Equal(0, program.ExitCode);
				Assert.Equal("msiexec /i \"/tmp/new setup.msi\"", output.Trim());
			}
		}
	}
}
