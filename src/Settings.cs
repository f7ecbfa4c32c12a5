/*
 * Settings is the root object that XmlSerializer writes to Settings.xml next to the executable. It
 * has two sections: the main form layout and general application settings, which include the
 * remembered member list. Load reads a separate instance and copies its sections into this one.
 * Save overwrites the file. Both show failures through Global.ShowErrorMsg and return false
 * instead of throwing. In the nested section classes, setters turn negative sizes and positions
 * into 0.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace eBayFeedbackViewer
{
	#region Header
	public class Settings
	{
		#region Variables
		private XmlSerializer _Serialiser;
		private string _FilePath;
		#endregion

		#region Properties
		#region Private
		[XmlIgnore()]
		private XmlSerializer Serialiser 
		{
			get
			{
				// Built for the runtime type on first use and then shared by Load and Save.
				if (_Serialiser == null)
				{ _Serialiser = new XmlSerializer(this.GetType()); }
				return _Serialiser;
			}
		}

		[XmlIgnore()]
		private string FilePath
		{
			get 
			{
				if (_FilePath == null) 
				{ _FilePath = Application.StartupPath + @"\Settings.xml";}
				return _FilePath;
			}
		}
		#endregion

		[XmlElement(ElementName="MAIN_FORM")]
		public MainFormSettingsBase MainFormSettings
		{
			get { return _MainFormSettings; }
			set { _MainFormSettings = value; }
		}
		private MainFormSettingsBase _MainFormSettings = new MainFormSettingsBase();

		[XmlElement(ElementName="APP_SETTINGS")]
		public MiscSettings AppSettings
		{
			get { return _AppSettings; }
			set { _AppSettings = value; }
		}
		private MiscSettings _AppSettings = new MiscSettings();
		#endregion

		#region Methods
		public bool Load()
		{
			StreamReader reader = null;
			bool success = false;
			try
			{
				// If the file is missing, Load returns false, keeps the defaults and shows no
				// error.
				if (File.Exists(FilePath))
				{
					reader = new StreamReader(FilePath);
					Settings mySettings = (Settings)Serialiser.Deserialize(reader);
					// The serializer adds the stored members through MemberCollection.Add, which
					// puts each on top, so the order is turned back to newest first.
					mySettings.AppSettings.Members.Reverse();
					// The sections are copied into this object rather than replacing it, because
					// Global keeps a reference to this instance.
					MainFormSettings = mySettings.MainFormSettings;
					AppSettings = mySettings.AppSettings;
					success = true;
				}				
			}
			catch(Exception ex)
			{
				Global.ShowErrorMsg(new Exception("Method 'Settings.Load' failed.", ex));
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
			return success;
		}

		public bool Save()
		{
			StreamWriter writer = null;
			bool success = false;
			try
			{
				// Passing false replaces any existing file instead of appending to it.
				writer = new StreamWriter(FilePath, false);
				Serialiser.Serialize(writer, this);
				writer.Flush();
				writer.Close();
				success = true;
			}
			catch(Exception ex)
			{
				Global.ShowErrorMsg(new Exception("Method 'Settings.Save' failed.", ex));
			}
			finally
			{
				if (writer != null)
					writer.Close();
			}
			return success;
		}
		#endregion

		public class FormSettings
		{
			[XmlElement(ElementName="WIDTH")]
			public int Width
			{
				get { return _Width; }
				set
				{
					// The -1 default survives only when no value is ever assigned, for example
					// when the file lacks the element. A stored -5 loads as 0.
					if (value < 0) { value = 0; }
					_Width = value; 
				}
			}
			private int _Width = -1;
			[XmlElement(ElementName="HEIGHT")]
			public int Height
			{
				get { return _Height; }
				set { 
					if (value < 0) { value = 0; }
					_Height = value; 
				}
			}
			private int _Height = -1;
			[XmlElement(ElementName="TOP")]
			public int Top
			{
				get { return _Top; }
				set { 
					if (value < 0) { value = 0; }
					_Top = value; 
				}
			}
			private int _Top = -1;
			[XmlElement(ElementName="LEFT")]
			public int Left
			{
				get { return _Left; }
				set { 
					if (value < 0) { value = 0; }
					_Left = value; 
				}
			}
			private int _Left = -1;
			[XmlElement(ElementName="WINDOW_STATE")]
			public FormWindowState WindowState
			{
				get { return _WindowState; }
				set { _WindowState = value; }
			}
			private FormWindowState _WindowState = FormWindowState.Normal;
		}

        /// <summary>
        /// This class hold settings for the main form. Please note naming
        /// to avoid conflict with MainFormSettings.
        /// </summary>
		public class MainFormSettingsBase : FormSettings
		{
			[XmlElement(ElementName="TREE_VIEW_WIDTH")]
			public int TreeViewWidth
			{
				get { return _TVWidth; }
				set
				{ 
					if (value < 0) { value = 0; }
					_TVWidth = value; 
				}
			}
			private int _TVWidth = -1;
			
			[XmlArray("COLUMN_WIDTHS")]
			public ArrayList ColumnWidths
			{
				get { return _Columns; }
				set { _Columns = value; }
			}
			private ArrayList _Columns = new ArrayList();
		}

		public class MiscSettings
		{
			[XmlArray("MEMBERS")]
			public MemberCollection Members
			{
				get { return _Members; }
				set { _Members = value; }
			}
			/// <summary>
			/// Adding a member whose UserID is already listed replaces the old entry, and the new
			/// one is inserted at index 0. Load's Reverse depends on this.
			/// </summary>
			private MemberCollection _Members = new MemberCollection();

			[XmlElement("MAX_CONNECTIONS")]
			public int MaxConnections
			{
				get { return _MaxConnections; }
				set { _MaxConnections = value; }
			}
			/// <summary>
			/// Before each page request, ServicePointManager.DefaultConnectionLimit is set to this
			/// value if it differs.
			/// </summary>
			private int _MaxConnections = 10;

			[XmlElement("FEEDBACK_PER_PAGE")]
			public int FeedbackPerPage
			{
				get { return _FeedbackPerPage; }
				set { _FeedbackPerPage = value; }
			}
			/// <summary>
			/// Sent as the items parameter of every page address. It also multiplies the page count
			/// in the progress percentage: with 3 pages and 200 per page, 150 loaded items show as
			/// 25.
			/// </summary>
			private int _FeedbackPerPage = 200;
			
			[XmlElement("MAX_LIST_ITEMS")]
			public int MaxListItems
			{
				get { return _MaxListItems; }
				set { _MaxListItems = value; }
			}
			private int _MaxListItems = 5000;
			
		}
	}
	#endregion
}
