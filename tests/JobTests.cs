using System;
using System.Windows.Forms;
using Xunit;

namespace eBayFeedbackViewer.Tests
{
	public class JobTests
	{
		[Fact]
		public void StartShowsTheTitledWindowWithTheSavedSettings()
		{
			frmMain form = Ui.Form;
			Assert.Equal("eBay Feedback Viewer", Ui.Run(() => form.Text));
			Assert.Equal(700, Ui.Run(() => form.Width));
			Assert.Equal(260, Ui.Run(() => Ui.Get<TreeView>(form, "tvMembers").Width));
			Assert.Equal(150, Ui.Run(() => Ui.Get<ListView>(form, "lvDetails").Columns[0].Width));
			Assert.Equal("newestmember", Ui.Run(() => Ui.Get<ComboBox>(form, "ddlUserName").Text));
			Assert.Equal(2, Ui.Run(() => Ui.Get<ComboBox>(form, "ddlUserName").Items.Count));
		}
	}
}
