/*
 * Lets the user enter or pick a user name, start a feedback request for it, and browse the result.
 * The left tree shows member info and per-period feedback counts, and the right list shows single
 * feedback entries filtered by the selected tree node. Tree nodes carry their filter in Tag: a
 * rating period on period folders, and a FromType or RatingType on leaf nodes. AfterSelect reads
 * that tag, plus the parent's period for leaves, to choose a FilterList overload. _SelectedMember
 * is the shared state, and it must be set before the tree is built because building selects a node
 * that reads it. Window layout, column widths and remembered members come from Global.Settings on
 * load and go back to it on close.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Reflection;

namespace eBayFeedbackViewer
{
	/// <summary>
	/// Summary description for frmMain.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TreeView tvMembers;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.ListView lvDetails;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ColumnHeader clmComment;
		private System.Windows.Forms.ColumnHeader clmFromType;
		private System.Windows.Forms.ColumnHeader clmActionType;
		private System.Windows.Forms.ColumnHeader clmRatingType;
		private System.Windows.Forms.ColumnHeader clmReply;
		private System.Windows.Forms.ColumnHeader clmUserID;
		private System.Windows.Forms.ColumnHeader clmItemNumber;
		private System.Windows.Forms.ColumnHeader clmDate;
		public System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.ComboBox ddlUserName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button butGetFeedback;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Values are used as indexes into imageList1 in declaration order (Folder 0 through Stats
		/// 6), so this order must match the order of images in the image list stream.
		/// </summary>
		private enum ImgX
		{
			Folder,
			User,
			Positive,
			Neutral,
			Negative,
			Scales,
			Stats
		}
		private MenuItem menuItem3;
		private MenuItem menuItem4;
		private MenuItem menuItem5;
		private SaveFileDialog saveFileDialog1;
		private Button butClear;
		/// <summary>
		/// GetStatusBarText reads the member through this property, while other methods use the
		/// field directly, so both always see the same member.
		/// </summary>
		public MemberItem SelectedMember
		{
			get{ return _SelectedMember; }
			set{ _SelectedMember = value; }
		}
		private MemberItem _SelectedMember = null;

		public frmMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Replaces the designer's placeholder caption; handlers are attached after
			// InitializeComponent because the controls do not exist before it runs.
			this.Text = Global.AssemblyTitle;

            this.Closed	+= new EventHandler(frmMain_Closed);
            this.Load += new EventHandler(frmMain_Load);
            this.Activated += new EventHandler(frmMain_Activated);
            this.Resize += new EventHandler(frmMain_Resize);
			butGetFeedback.Click += new EventHandler(butGetFeedback_Click);
			ddlUserName.SelectedIndexChanged += new EventHandler(ddlUserName_SelectedIndexChanged);
			tvMembers.AfterSelect += new TreeViewEventHandler(tvMembers_AfterSelect);
			lvDetails.ColumnClick += new ColumnClickEventHandler(lvDetails_ColumnClick);
		}

        private void frmMain_Activated(object sender, EventArgs e)
        {
        }	

        void frmMain_Closed(object sender, EventArgs e)
        {
            // A minimized window is saved as Normal, so the program never starts hidden; a
            // maximized one survives a restart.
            Global.Settings.MainFormSettings.WindowState = (WindowState == FormWindowState.Minimized ? FormWindowState.Normal : WindowState);
            // Restoring Normal before reading the bounds stores the restored size and position,
            // not the full-screen size of a maximized window.
            WindowState = FormWindowState.Normal;

            Global.Settings.MainFormSettings.TreeViewWidth = this.tvMembers.Width;
            Global.Settings.MainFormSettings.Width = this.Width;
            Global.Settings.MainFormSettings.Height = this.Height;
            Global.Settings.MainFormSettings.Left = this.Left;
            Global.Settings.MainFormSettings.Top = this.Top;
            // A fresh list replaces the old one, and widths are stored in column order, which Load
            // relies on when it applies them by index.
            Global.Settings.MainFormSettings.ColumnWidths = new ArrayList();
            foreach (ColumnHeader ch in lvDetails.Columns)
            {
                Global.Settings.MainFormSettings.ColumnWidths.Add(ch.Width);
            }
        }

        void frmMain_Load(object sender, EventArgs e)
        {
            // Any value of -1 or lower means nothing was saved, so the designer size and the
            // CenterScreen position stay; zero counts as a saved value.
            if (Global.Settings.MainFormSettings.Width > -1)
            {
                this.Width = Global.Settings.MainFormSettings.Width;
            }
            if (Global.Settings.MainFormSettings.Height > -1)
            {
                this.Height = Global.Settings.MainFormSettings.Height;
            }
            if (Global.Settings.MainFormSettings.Left > -1)
            {
                this.Left = Global.Settings.MainFormSettings.Left;
            }
            if (Global.Settings.MainFormSettings.Top > -1)
            {
                this.Top = Global.Settings.MainFormSettings.Top;
            }
            // The state is applied after the bounds, so a window saved as maximized still gets the
            // saved normal bounds when the user restores it.
            WindowState = Global.Settings.MainFormSettings.WindowState;

            if (Global.Settings.MainFormSettings.TreeViewWidth > -1)
            {
                this.tvMembers.Width = Global.Settings.MainFormSettings.TreeViewWidth;
            }
            // The saved list must have no more entries than the eight columns, because each index
            // addresses lvDetails.Columns directly.
            for (int i = 0; i < Global.Settings.MainFormSettings.ColumnWidths.Count; i++)
            {
                lvDetails.Columns[i].Width = (int)Global.Settings.MainFormSettings.ColumnWidths[i];
            }


            ddlUserName.Items.Clear();
            // The combo box is rebuilt from the stored members in collection order, and the first
            // one becomes the visible text.
            foreach (MemberItem mItem in Global.Settings.AppSettings.Members)
            {
                ddlUserName.Items.Add(mItem.UserID);
            }
            if (ddlUserName.Items.Count > 0)
            {
                ddlUserName.Text = ddlUserName.Items[0].ToString();
            }
        }

        void frmMain_Resize(object sender, EventArgs e)
        {
            // Keeps the tree at least 50 pixels narrower than the form so the splitter and list
            // stay reachable; for example, a 400-pixel form with a 380-pixel tree narrows the tree
            // to 350.
            if (this.tvMembers.Width > (this.Width - 50))
            {
                this.tvMembers.Width = this.Width - 50;
            }
        }
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmMain));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.lvDetails = new System.Windows.Forms.ListView();
			this.clmComment = new System.Windows.Forms.ColumnHeader();
			this.clmReply = new System.Windows.Forms.ColumnHeader();
			this.clmUserID = new System.Windows.Forms.ColumnHeader();
			this.clmFromType = new System.Windows.Forms.ColumnHeader();
			this.clmActionType = new System.Windows.Forms.ColumnHeader();
			this.clmRatingType = new System.Windows.Forms.ColumnHeader();
			this.clmDate = new System.Windows.Forms.ColumnHeader();
			this.clmItemNumber = new System.Windows.Forms.ColumnHeader();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.tvMembers = new System.Windows.Forms.TreeView();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.ddlUserName = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.butGetFeedback = new System.Windows.Forms.Button();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.butClear = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem1});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem3,
																					  this.menuItem4,
																					  this.menuItem5});
			this.menuItem1.Text = "File";
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 0;
			this.menuItem3.Text = "Save as CSV";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 1;
			this.menuItem4.Text = "-";
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 2;
			this.menuItem5.Text = "Exit";
			this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(this.lvDetails);
			this.panel1.Controls.Add(this.splitter1);
			this.panel1.Controls.Add(this.tvMembers);
			this.panel1.Location = new System.Drawing.Point(8, 32);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(420, 192);
			this.panel1.TabIndex = 0;
			// 
			// lvDetails
			// 
			this.lvDetails.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.clmComment,
																						this.clmReply,
																						this.clmUserID,
																						this.clmFromType,
																						this.clmActionType,
																						this.clmRatingType,
																						this.clmDate,
																						this.clmItemNumber});
			this.lvDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvDetails.FullRowSelect = true;
			this.lvDetails.Location = new System.Drawing.Point(124, 0);
			this.lvDetails.Name = "lvDetails";
			this.lvDetails.Size = new System.Drawing.Size(296, 192);
			this.lvDetails.SmallImageList = this.imageList1;
			this.lvDetails.TabIndex = 2;
			this.lvDetails.View = System.Windows.Forms.View.Details;
			// 
			// clmComment
			// 
			this.clmComment.Text = "Comment";
			// 
			// clmReply
			// 
			this.clmReply.Text = "Reply";
			// 
			// clmUserID
			// 
			this.clmUserID.Text = "User ID";
			// 
			// clmFromType
			// 
			this.clmFromType.Text = "From";
			// 
			// clmActionType
			// 
			this.clmActionType.Text = "Action";
			// 
			// clmRatingType
			// 
			this.clmRatingType.Text = "Rating";
			// 
			// clmDate
			// 
			this.clmDate.Text = "Date";
			// 
			// clmItemNumber
			// 
			this.clmItemNumber.Text = "Item Number";
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(121, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 192);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// tvMembers
			// 
			this.tvMembers.Dock = System.Windows.Forms.DockStyle.Left;
			this.tvMembers.ImageList = this.imageList1;
			this.tvMembers.Location = new System.Drawing.Point(0, 0);
			this.tvMembers.Name = "tvMembers";
			this.tvMembers.Size = new System.Drawing.Size(121, 192);
			this.tvMembers.TabIndex = 0;
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 225);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(432, 16);
			this.statusBar1.TabIndex = 1;
			// 
			// ddlUserName
			// 
			this.ddlUserName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right) 
				| System.Windows.Forms.AnchorStyles.Top)));
			this.ddlUserName.Location = new System.Drawing.Point(104, 5);
			this.ddlUserName.Name = "ddlUserName";
			this.ddlUserName.Size = new System.Drawing.Size(136, 21);
			this.ddlUserName.TabIndex = 2;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 5);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 23);
			this.label1.TabIndex = 3;
			this.label1.Text = "eBay User Name:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// butGetFeedback
			// 
			this.butGetFeedback.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.butGetFeedback.Location = new System.Drawing.Point(248, 5);
			this.butGetFeedback.Name = "butGetFeedback";
			this.butGetFeedback.Size = new System.Drawing.Size(88, 23);
			this.butGetFeedback.TabIndex = 4;
			this.butGetFeedback.Text = "Get Feedback";
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.DefaultExt = "csv";
			this.saveFileDialog1.Filter = "CSV files|*.csv";
			this.saveFileDialog1.Title = "Select the save location for the file";
			// 
			// butClear
			// 
			this.butClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.butClear.Location = new System.Drawing.Point(344, 5);
			this.butClear.Name = "butClear";
			this.butClear.Size = new System.Drawing.Size(80, 23);
			this.butClear.TabIndex = 5;
			this.butClear.Text = "Clear History";
			this.butClear.Click += new System.EventHandler(this.butClear_Click);
			// 
			// frmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(432, 241);
			this.Controls.Add(this.butClear);
			this.Controls.Add(this.butGetFeedback);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.ddlUserName);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.panel1);
			this.Menu = this.mainMenu1;
			this.Name = "frmMain";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "frmMain";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Rebuilds the whole tree for one member: a root node with a "User Info" folder of plain
		/// facts and a "Feedback" folder with one subfolder per entry in RecentRating. Indexes 0 to
		/// 3 map to month, 6 months, 12 months and all time.
		/// </summary>
		private void PopulateTreeView(MemberItem Item)
		{
			tvMembers.Nodes.Clear();

			TreeNode tnMember = AddTVNode(Item.UserID + " (" + Item.FeedbackPercent + ")", null, ImgX.User);

			TreeNode tnRoot = AddTVNode("User Info", tnMember, ImgX.Folder);
			tnMember.Expand();
			AddTVNode("Overall Score: " + Item.FeedbackScore, tnRoot, ImgX.Scales);
			AddTVNode("Score Percentage: " + Item.FeedbackPercent, tnRoot, ImgX.Stats);
			AddTVNode("Member Since: " + Item.MemberSince, tnRoot, ImgX.Stats);
			AddTVNode("Location: " + Item.Location, tnRoot, ImgX.Stats);
			AddTVNode(Item.BidRetractions, tnRoot, ImgX.Stats);
			AddTVNode("Positive Users: " + Item.PostiveCount, tnRoot, ImgX.User);
			AddTVNode("Negative Users: " + Item.NegativeCount, tnRoot, ImgX.User);

			tnRoot = AddTVNode("Feedback", tnMember, ImgX.Folder);
			// This tag lets selecting the Feedback folder itself list all feedback.
			tnRoot.Tag = MemberCollection.RecentRatingPeriods.AllTime;

			TreeNode tnList;
			string sPeriod = "";
			string sStatus = "";
			// Only a starting value; cases 0 to 3 each overwrite it.
			MemberCollection.RecentRatingPeriods Period = MemberCollection.RecentRatingPeriods.PastMonth;

			switch (Item.Feedback.Status)
			{
				case FeedbackCollection.CollectionStatus.Pending:
					sStatus = "No Feedback Loaded";
					break;
				case FeedbackCollection.CollectionStatus.Loading:
					sStatus = "Loading";
					break;
				case FeedbackCollection.CollectionStatus.Ready:
					sStatus = "Ready";
					break;
			}
			for (int i = 0; i < Item.RecentRating.Length; i++)
			{
				switch (i)
				{
					case 0:
						sPeriod = "Last Month";
						Period = MemberCollection.RecentRatingPeriods.PastMonth;
						break;
					case 1:
						sPeriod = "Last 6 Months";
						Period = MemberCollection.RecentRatingPeriods.Past6Months;
						break;
					case 2:
						sPeriod = "Last 12 Months";
						Period = MemberCollection.RecentRatingPeriods.Past12Months;
						break;
					case 3:
						sPeriod = "All Time";
						Period = MemberCollection.RecentRatingPeriods.AllTime;
						break;
				}
				tnList = AddTVNode(sPeriod, tnRoot, ImgX.Folder);

				// Until the collection is Ready, neither the period folder nor its children get a
				// Tag, so selecting them clears the list instead of filtering feedback that is not
				// loaded.
				if (Item.Feedback.Status != FeedbackCollection.CollectionStatus.Ready)
				{
					AddTVNode("Buyers: " + sStatus, tnList, ImgX.Stats);
					AddTVNode("Sellers: " + sStatus, tnList, ImgX.Stats);
					AddTVNode("Positive: " + sStatus, tnList, ImgX.Positive);
					AddTVNode("Neutral: " + sStatus, tnList, ImgX.Neutral);
					AddTVNode("Negative: " + sStatus, tnList, ImgX.Negative);
				}
				else
				{
					// Leaf handlers in AfterSelect read this tag through e.Node.Parent.Tag, so
					// every tagged leaf must sit directly under a period folder tagged here.
					tnList.Tag = Period;

					AddTVNode("Buyers: " + Item.RecentRating[i].Buyers, tnList, ImgX.Stats).Tag =
                        FeedbackCollection.FromType.Buyer;
					AddTVNode("Sellers: " + Item.RecentRating[i].Sellers, tnList, ImgX.Stats).Tag =
                        FeedbackCollection.FromType.Seller;
					AddTVNode("Positive: " + Item.RecentRating[i].Positive, tnList, ImgX.Positive).Tag =
                        FeedbackCollection.RatingType.Positive;
					AddTVNode("Neutral: " + Item.RecentRating[i].Neutral, tnList, ImgX.Neutral).Tag =
                        FeedbackCollection.RatingType.Neutral;
					AddTVNode("Negative: " + Item.RecentRating[i].Negative, tnList, ImgX.Negative).Tag =
                        FeedbackCollection.RatingType.Negative;
				}
			}
			tvMembers.Focus();
			// Selects the first period folder under "Feedback" (Last Month). Setting SelectedNode
			// raises AfterSelect, which fills the list when the feedback is Ready. This path needs
			// RecentRating to have at least one entry.
			tvMembers.SelectedNode = tvMembers.Nodes[0].Nodes[1].Nodes[0];
			tvMembers.SelectedNode.EnsureVisible();
			tvMembers.SelectedNode.Expand();
		}

		/// <summary>
		/// Clears and refills the list from a collection, one row per item. The row's icon follows
		/// its rating type. If an item has none of the three rating types, the previous row's icon
		/// is reused, or Folder (0) for the first row.
		/// </summary>
		private void PopulateListView(FeedbackCollection fbCollection)
		{
			ListViewItem lvItem;
			int Image = 0;
		
			lvDetails.Items.Clear();
			int iCnt = 0;
			foreach (FeedbackItem fbItem in fbCollection)
			{
				// The check runs before the add, so with MaxListItems of 100 rows are added for
				// iCnt 0 through 99, giving 100 rows before the note appears.
				if (iCnt >= Global.Settings.AppSettings.MaxListItems)
				{
					// AfterSelect sets the status text before calling this method, so the note is
					// appended after the period description.
					statusBar1.Text += " - (max. " + Global.Settings.AppSettings.MaxListItems.ToString() + " listed)";
					break;
				}
				switch (fbItem.RatingType)
				{
					case FeedbackCollection.RatingType.Positive:
						Image = System.Convert.ToInt16(ImgX.Positive);
						break;
					case FeedbackCollection.RatingType.Neutral:
						Image = System.Convert.ToInt16(ImgX.Neutral);
						break;
					case FeedbackCollection.RatingType.Negative:
						Image = System.Convert.ToInt16(ImgX.Negative);
						break;
				}
				// Sub-item order must match the designer's column order (Comment, Reply, User ID,
				// From, Action, Rating, Date, Item Number), because the CSV export takes header
				// names by the same index.
				lvItem = new ListViewItem(new string[] {
															fbItem.Comment,
															fbItem.Reply,
															fbItem.MemberID,
															fbItem.FromType.ToString(),
															fbItem.ActionType.ToString(),
															fbItem.RatingType.ToString(),
															fbItem.Date.ToString(Global.DateFormat),
															fbItem.ItemNumber}, Image);

				lvDetails.Items.Add(lvItem);
				iCnt++;
			}
		}

		private TreeNode AddTVNode(string Text, TreeNode ParentNode, ImgX ImageIndex)
		{
			// The same index is used for the normal and selected image, so a node keeps its icon
			// when selected. A null parent makes a root node.
			TreeNode tnNew = new TreeNode(Text, System.Convert.ToInt16(ImageIndex), System.Convert.ToInt16(ImageIndex));
		
			if (ParentNode == null)
			{
				tvMembers.Nodes.Add(tnNew);			
			}
			else
			{
				ParentNode.Nodes.Add(tnNew);
			}
			return tnNew;
		}

		public void ApplyMemberItem(MemberItem Item)
		{
            // BeginInvoke queues ShowMemberItem on the thread that owns lvDetails and returns at
            // once, so this can be called from a worker thread without touching controls there;
            // the tree updates later.
            lvDetails.BeginInvoke(new MemberItemHandler(ShowMemberItem), new object[] { Item });

		}

		/// <summary>
		/// Its signature matches ShowMemberItem so that method can be passed to BeginInvoke.
		/// </summary>
		private delegate void MemberItemHandler(MemberItem Item);

        void ShowMemberItem(MemberItem Item)
		{
			// The list and status bar then read the member that the tree shows.
			_SelectedMember = Item;
			PopulateTreeView(Item);
		}

		private void butGetFeedback_Click(object sender, System.EventArgs e)
		{
			string sUserName = ddlUserName.Text;

			// An empty name starts nothing and leaves the combo box unchanged.
			if (sUserName.Equals(String.Empty)) return;
			
			// A new member holding only the user ID is stored before the request starts.
			MemberItem member = new MemberItem();
			member.UserID = sUserName;
			Global.Settings.AppSettings.Members.Add(member);
			
			GetFeedback.StartRequest(member);
			// Moves the name to the top of the combo box: an exact match is removed and reinserted
			// at 0, so items a, b, c become b, a, c after requesting b.
			for (int i = 0; i < ddlUserName.Items.Count; i++)
			{
				if (ddlUserName.Items[i].Equals(sUserName)) 
				{
					ddlUserName.Items.RemoveAt(i);
					break;
				}
			}
			ddlUserName.Items.Insert(0, sUserName);
            ddlUserName.Text = sUserName;
		}

		private void ddlUserName_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string sUserName = ddlUserName.Text;
			if (sUserName.Equals(string.Empty)) return;
			
			// A null result means no stored member has this name, and the views stay as they were.
			MemberItem member = Global.Settings.AppSettings.Members[sUserName];
			if (member != null)
			{
				_SelectedMember = member;
				PopulateTreeView(member);
			}
		}

		private void tvMembers_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Nodes without a tag (the member node, User Info entries, and folders of unloaded
			// feedback) empty the list. The three checks below are independent, and each one sets
			// the status bar before it fills the list.
			if (e.Node.Tag == null)
			{
                lvDetails.Items.Clear();
                return;
            }
			if (e.Node.Tag is MemberCollection.RecentRatingPeriods)
			{
                statusBar1.Text = GetStatusBarText((MemberCollection.RecentRatingPeriods)e.Node.Tag);
				
				switch ((MemberCollection.RecentRatingPeriods)e.Node.Tag)
				{
					case MemberCollection.RecentRatingPeriods.AllTime:
						PopulateListView(_SelectedMember.Feedback);
						break;
					case MemberCollection.RecentRatingPeriods.PastMonth:
						// Windows are measured back from the current time at click time using
						// calendar arithmetic; on 31 March, AddMonths(-1) lands on the last day of
						// February.
						PopulateListView(_SelectedMember.Feedback.FilterList(System.DateTime.Now.AddMonths(-1), System.DateTime.Now));
						break;
					case MemberCollection.RecentRatingPeriods.Past6Months:
						PopulateListView(_SelectedMember.Feedback.FilterList(System.DateTime.Now.AddMonths(-6), System.DateTime.Now));
						break;
					case MemberCollection.RecentRatingPeriods.Past12Months:
						PopulateListView(_SelectedMember.Feedback.FilterList(System.DateTime.Now.AddYears(-1), System.DateTime.Now));
						break;
				}
			}
			if (e.Node.Tag is FeedbackCollection.FromType)
			{
                // The cast relies on the leaf's parent being a period folder tagged in
                // PopulateTreeView.
                statusBar1.Text = GetStatusBarText((MemberCollection.RecentRatingPeriods)e.Node.Parent.Tag, (FeedbackCollection.FromType)e.Node.Tag);
				switch ((MemberCollection.RecentRatingPeriods)e.Node.Parent.Tag)
				{
					case MemberCollection.RecentRatingPeriods.AllTime:
						PopulateListView(_SelectedMember.Feedback.FilterList((FeedbackCollection.FromType)e.Node.Tag));
						break;
					case MemberCollection.RecentRatingPeriods.PastMonth:
                        PopulateListView(_SelectedMember.Feedback.FilterList(System.DateTime.Now.AddMonths(-1), System.DateTime.Now, (FeedbackCollection.FromType)e.Node.Tag));
						break;
                    case MemberCollection.RecentRatingPeriods.Past6Months:
                        PopulateListView(_SelectedMember.Feedback.FilterList(System.DateTime.Now.AddMonths(-6), System.DateTime.Now, (FeedbackCollection.FromType)e.Node.Tag));
						break;
                    case MemberCollection.RecentRatingPeriods.Past12Months:
                        PopulateListView(_SelectedMember.Feedback.FilterList(System.DateTime.Now.AddYears(-1), System.DateTime.Now, (FeedbackCollection.FromType)e.Node.Tag));
						break;
				}
			}
			if (e.Node.Tag is FeedbackCollection.RatingType)
			{
                statusBar1.Text = GetStatusBarText((MemberCollection.RecentRatingPeriods)e.Node.Parent.Tag, (FeedbackCollection.RatingType)e.Node.Tag);
				switch ((MemberCollection.RecentRatingPeriods)e.Node.Parent.Tag)
				{
					case MemberCollection.RecentRatingPeriods.AllTime:
						PopulateListView(_SelectedMember.Feedback.FilterList((FeedbackCollection.RatingType)e.Node.Tag));
						break;
					case MemberCollection.RecentRatingPeriods.PastMonth:
                        PopulateListView(_SelectedMember.Feedback.FilterList(System.DateTime.Now.AddMonths(-1), System.DateTime.Now, (FeedbackCollection.RatingType)e.Node.Tag));
						break;
					case MemberCollection.RecentRatingPeriods.Past6Months:
                        PopulateListView(_SelectedMember.Feedback.FilterList(System.DateTime.Now.AddMonths(-6), System.DateTime.Now, (FeedbackCollection.RatingType)e.Node.Tag));
						break;
					case MemberCollection.RecentRatingPeriods.Past12Months:
                        PopulateListView(_SelectedMember.Feedback.FilterList(System.DateTime.Now.AddYears(-1), System.DateTime.Now, (FeedbackCollection.RatingType)e.Node.Tag));
						break;
				}
			}
		}

		/// <summary>
		/// The count in brackets is the member's total feedback, not the number of rows shown; for
		/// example, "Total Feedback: (42) - Showing Last 6 Months".
		/// </summary>
		private string GetStatusBarText(MemberCollection.RecentRatingPeriods period)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Total Feedback: (");
			sb.Append(SelectedMember.Feedback.Count.ToString());
			sb.Append(") - ");
			switch (period)
			{
				case MemberCollection.RecentRatingPeriods.AllTime:
                    sb.Append("Showing All Records");
					break;
				case MemberCollection.RecentRatingPeriods.PastMonth:
                    sb.Append("Showing Last Months");
					break;
				case MemberCollection.RecentRatingPeriods.Past6Months:
                    sb.Append("Showing Last 6 Months");
					break;
				case MemberCollection.RecentRatingPeriods.Past12Months:
                    sb.Append("Showing Last 12 Months");
					break;
			}
			return sb.ToString();
		}
		private string GetStatusBarText(MemberCollection.RecentRatingPeriods period, FeedbackCollection.FromType fromType)
		{
			// Builds on the period text; a Buyer filter ends with " from Buyers".
			StringBuilder sb = new StringBuilder(GetStatusBarText(period));
			sb.Append(" from ");
			sb.Append(fromType.ToString());
			sb.Append("s");
			return sb.ToString();
		}
		private string GetStatusBarText(MemberCollection.RecentRatingPeriods period, FeedbackCollection.RatingType ratingType)
		{
			// Builds on the period text; a Negative filter ends with " of type Negative".
			StringBuilder sb = new StringBuilder(GetStatusBarText(period));
			sb.Append(" of type ");
			sb.Append(ratingType.ToString());
			return sb.ToString();
		}

		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			// Close raises Closed, so settings are saved the same way as when the window's own
			// close button is used.
			this.Close();
		}

		private void lvDetails_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// One sorter instance stays attached to the list, so any state it holds carries over
			// between header clicks; assigning it and calling Sort reorders the current rows.
			ListViewSorter Sorter = 
				(lvDetails.ListViewItemSorter == null) ? (new ListViewSorter()) : (ListViewSorter)lvDetails.ListViewItemSorter;
			Sorter.SortColumn = e.Column;
			lvDetails.ListViewItemSorter = Sorter;
			lvDetails.Sort();
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			// Writes the visible rows as CSV. An empty list produces an empty file with no header.
			if (saveFileDialog1.ShowDialog(this) == DialogResult.OK)
			{			
				StreamWriter fOut = null;
				try
				{
					StringBuilder sb = new StringBuilder();
					fOut = File.CreateText(saveFileDialog1.FileName);

					for (int i = 0; i < lvDetails.Items.Count; i++)
					{
						ListViewItem item = lvDetails.Items[i];
						if (i == 0)
						{
							// The header takes as many column titles as the first row has
							// sub-items, so header and rows have the same field count.
							for (int j = 0; j < item.SubItems.Count; j++)
							{
								if (j > 0) sb.Append(",");
								sb.Append(lvDetails.Columns[j].Text);
							}
							fOut.WriteLine(sb.ToString());
							sb.Remove(0, sb.Length);
						}
						for (int j = 0; j < item.SubItems.Count; j++)
						{
							if (j > 0) sb.Append(",");
							// Commas inside values become spaces instead of being quoted, so every
							// row splits into the same number of fields; "Great, fast" is written
							// as "Great  fast".
							sb.Append(item.SubItems[j].Text.Replace(",", " "));
						}
						fOut.WriteLine(sb.ToString());
						sb.Remove(0, sb.Length);
					}
				}
				catch (Exception ex)
				{
					// Any failure while creating or writing the file is wrapped with a plain
					// message and shown. The finally block still flushes and closes whatever was
					// opened.
					Global.ShowErrorMsg(new Exception("Unable to save to file", ex));
				}
				finally
				{
					if (fOut != null)
					{
						fOut.Flush();
						fOut.Close();
					}
				}
			}
		}

		private void butClear_Click(object sender, System.EventArgs e)
		{
			// Nothing changes on No. On Yes, the stored members and every view of them are
			// emptied.
			if (MessageBox.Show(this, "Are you sure you want to delete all history?", Global.AssemblyTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				Global.Settings.AppSettings.Members.Clear();
				ddlUserName.Items.Clear();
				ddlUserName.Text = string.Empty;
				tvMembers.Nodes.Clear();
				lvDetails.Items.Clear();
			}
		}
    }
}
