using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using MellaLor.SysTray.UI;
using Xunit;

namespace MellaLor.SysTray.Tests
{
    /// <summary>
    /// The page the agent asks the tray to show (uidisplay web page request).
    /// </summary>
    public class WebPageTests : TrayTest
    {
        private string _results = "none";
        private bool? _canceled;

        [Fact]
        public void APageClosedByTheUser_IsReportedCanceled()
        {
            Form.ShowWebPage("http://127.0.0.1:1/signin", 0, 0, (results, canceled) => { _results = results; _canceled = canceled; });
            var box = Tray.OpenForm<WebPageBox>();
            Assert.NotNull(box);

            box.Close();

            Assert.True(_canceled);
            Assert.Null(_results);
        }

        [Fact]
        public void WhatThePageHandsToExternalGetValue_IsTheResult()
        {
            Form.ShowWebPage("http://127.0.0.1:1/signin", 400, 300, (results, canceled) => { _results = results; _canceled = canceled; });
            var box = Tray.OpenForm<WebPageBox>();
            Assert.Equal(new System.Drawing.Size(400, 300), box.Size);

            new WebPageBox.ScriptBridge(box).GetValue("{'SignonToken':'abc'}");

            Assert.False(_canceled);
            Assert.Equal("{'SignonToken':'abc'}", _results);
        }
    
        [Fact]
        public void WithoutABrowserEngine_ThePagesTextIsShown_AndContinueAnswers()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18765/");
            listener.Start();
            try
            {
                Task.Run(() =>
                {
                    var context = listener.GetContext();
                    var page = Encoding.UTF8.GetBytes("<html><body>Sign in here</body></html>");
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                });

                Form.ShowWebPage("http://127.0.0.1:18765/signin", 0, 0, (results, canceled) => { _results = results; _canceled = canceled; });
                var box = Tray.OpenForm<WebPageBox>();

                Assert.Contains("Sign in here", Find<TextBox>(box, "textBoxPage").Text);
                Find<Button>(box, "buttonContinue").PerformClick();
                Assert.False(_canceled);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
