/*
 * Holds application-wide objects as static properties that create themselves on first read: the
 * settings, loaded from disk at that moment; the single main form; and the assembly title used as
 * the message box caption. Main either hands an update package to the Windows installer and exits,
 * or runs the main form and saves the settings once it closes. ShowErrorMsg reports a whole
 * exception chain and lets the user quit.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace eBayFeedbackViewer
{
	public class Global
	{
		#region Variables and Constants
		private static Settings _Settings = null;
		public static string DateFormat
		{
			get { return _DateFormat; }
		}
		private static string _DateFormat = "yyyy-MM-dd HH:mm";
		
		#region Assembly Properties
		public static Settings Settings
		{
			get 
			{
				// The first read of Global.Settings creates the object and reads the file. If that
				// read fails, the error is shown and the default values stay in place.
				if(_Settings == null)
				{
					_Settings = new Settings();
					_Settings.Load();
				}
				return _Settings;
				
			}
		}

		private static string _AssemblyTitle = null;
		public static string AssemblyTitle
		{
			get
			{
				if (_AssemblyTitle == null)
				{
					// Get the assembly title for the window caption and message boxes
					AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0];
					_AssemblyTitle = titleAttribute.Title;
				}
				return _AssemblyTitle;
			}
		}
		#endregion

		public static string MemberURL
		{
			get { return _MemberURL; }
		}

		private static string _MemberURL = @"http://feedback.ebay.com/ws/eBayISAPI.dll?ViewFeedback&userid=";

		private static frmMain _MainForm = null;
		public static frmMain MainForm
		{
			get
			{
				// Main passes this same instance to Application.Run, so every caller of MainForm
				// reaches the running window.
				if (_MainForm == null)
				{ _MainForm = new frmMain(); }
				return _MainForm;
			}
		}
		#endregion

		#region Methods
		public static void ShowErrorMsg(Exception ex)
		{
			string Msg = "Run time error:\r\n\r\nError Message:\r\n";
			// Walks the InnerException chain and writes one line per message. A wrapper such as
			// "Method StartRequest has failed." is therefore followed by its cause.
			while (ex != null)
			{
				Msg += ex.Message;
				Msg += "\r\n";
				ex = ex.InnerException;
			}
			Msg += "\r\nWould you like to quit the application?";
			// Yes ends the application; No returns to the caller, which carries on after the
			// failure.
			if (MessageBox.Show(MainForm, Msg, Global.AssemblyTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Stop)==DialogResult.Yes) 
			{Application.Exit();}
		}

		[STAThread]
		public static void Main(string[] args)
		{	
			// External App Launcher
			string[] CmdLine = Environment.GetCommandLineArgs();
			foreach (string s in CmdLine)
			{
				// An argument such as "/u=C:\setup.msi" runs msiexec /i "C:\setup.msi". Quotes in
				// the path are removed before it is wrapped in new ones.
				if(s.Split("=".ToCharArray())[0].ToLower().Equals("/u"))
				{
					string appUpdate = s.Split("=".ToCharArray())[1];
					string sysPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
					ProcessStartInfo startInfo = new ProcessStartInfo(sysPath + @"\msiexec.exe", "/i \"" + appUpdate.Replace("\"", "") + "\"");
					Process.Start(startInfo);
					Application.Exit();
					return;
				}
			}
			Application.Run(MainForm);
			// This runs only after the main form closes. The update path returns before this line
			// and saves nothing.
			Settings.Save();
		}

		#endregion
	}
}
