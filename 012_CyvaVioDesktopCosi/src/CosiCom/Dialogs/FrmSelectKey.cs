using System;
using System.Linq;
using System.Windows.Forms;
using CyvaVio.DesktopCosi.Services;

namespace CyvaVio.DesktopCosi.CosiCom.Dialogs
{
    /// <summary>
    /// Lets the user choose one of the registration keys of a product in the profile. Key is the
    /// chosen registration key after OK.
    /// </summary>
    internal class FrmSelectKey : Form
    {
        private readonly ListBox _keys = new ListBox { Dock = DockStyle.Fill };
        private readonly Button _ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };

        public string Key { get; private set; }

        public FrmSelectKey(string viewProduct, string productName, Profile profile)
        {
            Text = productName;
            StartPosition = FormStartPosition.CenterScreen;
            AcceptButton = _ok;
            // Without a product code match the first registered product is listed, as the
            // processor does when it checks for several keys.
            var product = profile.RegisteredProducts.FirstOrDefault(p => p.ProductCode == productName) ?? profile.RegisteredProducts.First();
            foreach (var regKey in product.RegistrationKeys)
            {
                _keys.Items.Add(regKey.RegistrationKey);
            }
            _keys.SelectedIndex = 0;
            Controls.Add(_keys);
            Controls.Add(_ok);
            _ok.Click += (s, e) => Key = (string)_keys.SelectedItem;
        }
    }
}
