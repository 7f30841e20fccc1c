using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CyvaVio.DesktopCosi;
using CyvaVio.DesktopCosi.CosiCom;
using CyvaVio.DesktopCosi.CosiCom.Dialogs;
using Xunit;

namespace CyvaVio.DesktopCosi.Tests
{
    public class WinFormsUIProviderTests
    {
        private class ParentForm : Form, IUserInterface
        {
            public void OnCosiFormShown(object sender, EventArgs e) { }
            public void OnCosiFormClosed(object sender, EventArgs e) { }
        }

        [Fact]
        public void ShowDisconnectedDialog_ShowsOneDialog()
        {
            using (var parent = new ParentForm())
            {
                var provider = new WinFormsUIProvider(parent, OnePassEnvironment.QA);

                provider.ShowDisconnectedDialog();
                provider.ShowDisconnectedDialog();

                var shown = Application.OpenForms.Cast<Form>().Where(f => f.Text == "Disconnected").ToList();
                Assert.Single(shown);
                Assert.True(shown[0].Visible);
                shown[0].Close();
            }
        }

        [Fact]
        public void ExtractSignonToken_ReadsThePagesSingleQuotedJson()
        {
            var scriptObject = new ScriptObject(value => { });

            Assert.Equal("abc", scriptObject.ExtractSignonToken("{'SignonToken':'abc'}"));
        }
    }
}
