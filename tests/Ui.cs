using System;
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
	/// Runs Global.MainForm on a UI thread of its own, as Global.Main does, after saving the
	/// settings it starts with, and points the program's web requests at the stand-in feedback
	/// site.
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

			Settings saved = new Settings();
			saved.MainFormSettings.Width = 700;
			saved.MainFormSettings.Height = 400;
			saved.MainFormSettings.Left = 10;
			saved.MainFormSettings.Top = 20;
			saved.MainFormSettings.TreeViewWidth = 260;
			saved.MainFormSettings.ColumnWidths.Add(150);
			saved.AppSettings.FeedbackPerPage = 4;
			MemberItem stored = new MemberItem();
			stored.UserID = "storedmember";
			stored.FeedbackScore = "42";
			stored.Location = "Ireland";
			saved.AppSettings.Members.Add(stored);
			MemberItem newest = new MemberItem();
			newest.UserID = "newestmember";
			saved.AppSettings.Members.Add(newest);
			saved.Save();

			ManualResetEvent shown = new ManualResetEvent(false);
			Thread thread = new Thread(() =>
			{
				_Form = Global.MainForm;
				_Form.Shown += (s, e) => shown.Set();
				Application.Run(_Form);
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			shown.WaitOne(30000);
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

		public static T Get<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		public static object Call(object owner, string name, params object[] args)
		{
			return owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
		}
	}
}
