using System;
using System.Drawing;
using System.Windows.Forms;
using MellaLor.Utilities.Services;

namespace MellaLor.Utilities.UI
{
    /// <summary>
    /// Lets the user pick a folder of a product on the service. The folders come from the
    /// service's folder tree of the product; after OK, _selectedPath holds the chosen folder as
    /// "&lt;product name&gt;\folder\sub folder".
    /// </summary>
    public class BrowseDialog : Form
    {
        public string _selectedPath;

        private readonly string _rootName;
        private readonly PaProductFamily _productFamily;
        private readonly IContentManagerService _service;
        private readonly bool _allowRootSelection;

        private readonly TreeView _tree;
        private readonly Button _ok;
        private readonly Button _cancel;

        public BrowseDialog(string rootName, PaProductFamily productFamily, IContentManagerService service, bool allowRootSelection)
        {
            _rootName = rootName;
            _productFamily = productFamily;
            _service = service;
            _allowRootSelection = allowRootSelection;

            Text = rootName;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(360, 420);

            _tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false, PathSeparator = "\\" };
            _tree.AfterSelect += (sender, e) => UpdateOkButton();
            _tree.NodeMouseDoubleClick += (sender, e) => { if (_ok.Enabled) Accept(); };

            _ok = new Button { Text = "OK", Enabled = false, Anchor = AnchorStyles.Right | AnchorStyles.Bottom, Size = new Size(80, 25) };
            _ok.Click += (sender, e) => Accept();
            _cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right | AnchorStyles.Bottom, Size = new Size(80, 25) };

            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            _ok.Location = new Point(buttons.Width - 180, 8);
            _cancel.Location = new Point(buttons.Width - 90, 8);
            buttons.Controls.Add(_ok);
            buttons.Controls.Add(_cancel);

            Controls.Add(_tree);
            Controls.Add(buttons);
            AcceptButton = _ok;
            CancelButton = _cancel;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadFolders();
        }

        private void LoadFolders()
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                var tree = _service.GetFolderTree(_rootName);
                TreeNode root = null;
                if (tree != null && tree.Resources != null && tree.Resources.Length > 0)
                {
                    tree.Walk((ResourceTree.TreeofAdcFoldersCallback)((parent, folder) =>
                    {
                        var parentNode = parent as TreeNode;
                        // The root node carries the product's name, whatever the service calls it.
                        var node = new TreeNode(parentNode == null ? _rootName : folder.Name);
                        if (parentNode == null)
                        {
                            root = node;
                            _tree.Nodes.Add(node);
                        }
                        else
                        {
                            parentNode.Nodes.Add(node);
                        }
                        return node;
                    }));
                }

                if (root == null)
                {
                    _tree.Nodes.Add(new TreeNode(_rootName));
                }
                _tree.Nodes[0].Expand();
                _tree.SelectedNode = _tree.Nodes[0];
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error(string.Format("Could not load the folders of {0} ({1}).", _rootName, _productFamily), ex);
                PaMessageBox.ShowError(UserMessages.GenericError());
                DialogResult = DialogResult.Cancel;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void UpdateOkButton()
        {
            var node = _tree.SelectedNode;
            _ok.Enabled = node != null && (_allowRootSelection || node.Parent != null);
        }

        private void Accept()
        {
            if (_tree.SelectedNode == null)
                return;
            _selectedPath = _tree.SelectedNode.FullPath;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
