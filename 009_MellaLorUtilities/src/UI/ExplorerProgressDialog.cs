using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace MellaLor.Utilities.UI
{
    /// <summary>
    /// A progress window in the manner of the shell's progress dialog: shown without blocking the
    /// caller (it runs on a thread of its own), updated through NameString, StatusString and Value
    /// (0-100), and closed with CloseDialog. The user's Cancel shows in HasUserCancelled.
    /// </summary>
    public class ExplorerProgressDialog
    {
        public enum ProgressDialogType
        {
            StandardProgress
        }

        /// <summary>Options of ShowDialog; AUTOTIME adds an estimate of the time left.</summary>
        public enum PROGDLG
        {
            AUTOTIME = 0x2
        }

        private readonly IntPtr _owner;
        private readonly ProgressDialogType _type;
        private readonly ManualResetEventSlim _shown = new ManualResetEventSlim();
        private readonly Stopwatch _watch = new Stopwatch();
        private Form _form;
        private Label _name;
        private Label _status;
        private Label _time;
        private ProgressBar _bar;
        private bool _autoTime;
        private volatile bool _cancelled;
        private uint _value;
        private string _nameString;
        private string _statusString;

        public ExplorerProgressDialog(IntPtr owner, ProgressDialogType type)
        {
            _owner = owner;
            _type = type;
        }

        public bool HasUserCancelled
        {
            get { return _cancelled; }
        }

        public string NameString
        {
            get { return _nameString; }
            set { _nameString = value; Update(() => _name.Text = value); }
        }

        public string StatusString
        {
            get { return _statusString; }
            set { _statusString = value; Update(() => _status.Text = value); }
        }

        public uint Value
        {
            get { return _value; }
            set
            {
                _value = Math.Min(value, 100u);
                var shown = (int)_value;
                var left = TimeLeft();
                Update(() =>
                {
                    _bar.Value = shown;
                    if (_autoTime)
                    {
                        _time.Text = left;
                    }
                });
            }
        }

        public void ShowDialog(PROGDLG[] flags)
        {
            _autoTime = flags != null && flags.Contains(PROGDLG.AUTOTIME);
            _watch.Start();
            var thread = new Thread(Run) { IsBackground = true, Name = "ExplorerProgressDialog" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            _shown.Wait(TimeSpan.FromSeconds(10));
        }

        public void CloseDialog()
        {
            Update(() => _form.Close());
        }

        private void Run()
        {
            _form = new Form
            {
                Text = _type == ProgressDialogType.StandardProgress ? "Downloading" : string.Empty,
                StartPosition = FormStartPosition.CenterScreen,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MinimizeBox = false,
                MaximizeBox = false,
                ClientSize = new Size(380, 130)
            };
            _name = new Label { Location = new Point(12, 10), Size = new Size(356, 18), Text = _nameString };
            _status = new Label { Location = new Point(12, 30), Size = new Size(356, 18), Text = _statusString };
            _bar = new ProgressBar { Location = new Point(12, 52), Size = new Size(356, 18), Minimum = 0, Maximum = 100 };
            _time = new Label { Location = new Point(12, 74), Size = new Size(250, 18) };
            var cancel = new Button { Text = "Cancel", Location = new Point(293, 96), Size = new Size(75, 25) };
            cancel.Click += (sender, e) => { _cancelled = true; cancel.Enabled = false; };
            _form.Controls.AddRange(new Control[] { _name, _status, _bar, _time, cancel });
            _form.Shown += (sender, e) => _shown.Set();
            _form.FormClosed += (sender, e) => _shown.Set();
            Application.Run(_form);
        }

        private string TimeLeft()
        {
            if (_value == 0)
            {
                return string.Empty;
            }

            var left = TimeSpan.FromMilliseconds(_watch.ElapsedMilliseconds * (100 - _value) / _value);
            return string.Format("About {0} second(s) left", (int)Math.Ceiling(left.TotalSeconds));
        }

        private void Update(Action action)
        {
            var form = _form;
            if (form == null || form.IsDisposed || !form.IsHandleCreated)
            {
                return;
            }

            try
            {
                form.BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // The window was closed meanwhile.
            }
        }
    }
}
