using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using eBayFeedbackViewer;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace eBayFeedbackViewer.Tests
{
	/// <summary>
	/// Runs Global.MainForm on a UI thread of its own, as Global.Main does, and points the
	/// program's web requests at the stand-in feedback site.
	/// </summary>
	public static class Ui
	{
		private static frmMain _Form;

		public static frmMain Form
		{
			get
			{
				lock (typeof(Ui))
				{
					if (_Form == null) Start();
				}
				return _Form;
			}
		}

		private static void Start()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			new Thread(() => FeedbackSite.Program.Serve(listener)) { IsBackground = true }.Start();
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);

			// Settings.xml is left out, so the program starts with the defaults, and a download
			// takes more than one page.
			File.Delete(SettingsPath);
			Global.Settings.AppSettings.FeedbackPerPage = 4;

			ManualResetEvent shown = new ManualResetEvent(false);
			Exception failure = null;
			Thread thread = new Thread(() =>
			{
				try
				{
					frmMain form = Global.MainForm;
					form.Shown += (s, e) => { _Form = form; shown.Set(); };
					Application.Run(form);
				}
				catch (Exception ex)
				{
					failure = ex;
					shown.Set();
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			shown.WaitOne(30000);
			if (_Form == null) throw new InvalidOperationException("The main window did not show.", failure);
		}

		/// <summary>
		/// Where Settings keeps its file.
		/// </summary>
		public static string SettingsPath
		{
			get { return (string)typeof(Settings).GetProperty("FilePath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(new Settings()); }
		}

		public static T Run<T>(Func<T> func)
		{
			return (T)Form.Invoke(func);
		}

		public static void Run(Action action)
		{
			Form.Invoke(action);
		}

		/// <summary>
		/// Polls on the UI thread until the condition holds; false after 30 seconds.
		/// </summary>
		public static bool WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 300; i++)
			{
				if (Run(condition)) return true;
				Thread.Sleep(100);
			}
			return false;
		}

		/// <summary>
		/// Calls answer with each open window from a timer on the UI thread, until it returns
		/// true; so a modal dialog opened next in the same call can be answered.
		/// </summary>
		public static void Answer(Func<Form, bool> answer)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 300;
			timer.Tick += (s, e) =>
			{
				foreach (Form open in Application.OpenForms)
				{
					if (open.Visible && answer(open))
					{
						timer.Stop();
						return;
					}
				}
			};
			timer.Start();
		}

		/// <summary>
		/// Reads a private field of the owner or of a class it derives from.
		/// </summary>
		public static T Get<T>(object owner, string name)
		{
			for (Type type = owner.GetType(); ; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
				if (field != null) return (T)field.GetValue(owner);
			}
		}

		public static object Call(Type type, object owner, string name, params object[] args)
		{
			return type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
		}
	}
}
