// Part of the start (stubs/Host), standing in for Outlook's explorer and inspector windows (no Outlook here): the
// folders of the stand-in mail store, the items of the chosen folder (the selection is Explorer.Selection), an
// inspector window on double-click, Send/Receive, and the add-in's ribbon or command bars and context menus rendered
// by AddinControls. Choosing a folder raises the add-in's ExplorerBeforeFolderSwitch; closing the window unloads it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Outlook;
using Stubs.Mail;

namespace Stubs.Host {
    public sealed class ExplorerForm : Form {
        private readonly AddinHost _host;
        private readonly TreeView _folders = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly ListView _items = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = true, HideSelection = false };
        private readonly ToolStripStatusLabel _status = new ToolStripStatusLabel();
        private readonly FlowLayoutPanel _ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false };
        private readonly SplitContainer _split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
        private readonly Timer _timer = new Timer { Interval = 250 };
        private AddinControls _controls;
        private string _shown;
        private bool _selecting;
        private bool _readRibbonCreated;

        public ExplorerForm(AddinHost host) {
            _host = host;
            Text = host.Profile.Name + " - Outlook " + host.HostVersion + " (stand-in)";
            Size = new Size(1000, 640);
            _items.Columns.Add("From", 200);
            _items.Columns.Add("Subject", 420);
            _items.Columns.Add("Received", 140);
            _items.ContextMenuStrip = new ContextMenuStrip();
            _items.ContextMenuStrip.Opening += ContextMenu_Opening;
            _items.SelectedIndexChanged += (sender, e) => _host.Explorer.SetSelection(Selected());
            _items.DoubleClick += (sender, e) => OpenInspector();
            _folders.AfterSelect += Folders_AfterSelect;
            _split.Panel1.Controls.Add(_folders);
            _split.Panel2.Controls.Add(_items);
            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.Add(_status);
            Controls.Add(_split);
            Controls.Add(_ribbon);
            Controls.Add(statusStrip);
            foreach (Store store in host.Profile.Stores) {
                TreeNode node = new TreeNode(store.Name) { Tag = store.IpmRootFolder };
                AddFolders(node, store.IpmRootFolder);
                _folders.Nodes.Add(node);
            }
            _folders.ExpandAll();
            _timer.Tick += (sender, e) => Sync();
        }

        /// <summary>Shows the add-in's controls, once it is loaded (AddinHost.Start).</summary>
        public void ShowAddinControls() {
            _controls = new AddinControls(_host.Module.GetContainer());
            List<ToolStrip> strips = new List<ToolStrip>();
            ToolStrip outlook = new ToolStrip();
            // Outlook's own commands come down to this one Send/Receive button here, while
            // Outlook's ribbon and toolbars carry many built-in commands beside the add-in's.
            outlook.Items.Add(new ToolStripButton("Send/Receive", null, (sender, e) => SendReceive()));
            outlook.MinimumSize = _host.RibbonUI ? new Size(0, 44) : Size.Empty;
            strips.Add(outlook);
            strips.AddRange(_host.RibbonUI ? _controls.RibbonGroups(ADXRibbons.msrOutlookExplorer) : _controls.CommandBars());
            foreach (ToolStrip strip in strips) {
                AddinControls.Layout(strip);
                _ribbon.Controls.Add(strip);
            }
            SelectFolder(_host.Explorer.CurrentFolder);
            _timer.Start();
        }

        /// <summary>A strip of the host's own beside the add-in's controls.</summary>
        public void AddToolStrip(ToolStrip strip) {
            AddinControls.Layout(strip);
            _ribbon.Controls.Add(strip);
        }

        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            _host.Explorer.WindowHandle = Handle;
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            _split.SplitterDistance = 240;
        }

        protected override void OnFormClosing(FormClosingEventArgs e) {
            _timer.Stop();
            base.OnFormClosing(e);
            _host.Stop();
        }

        private void AddFolders(TreeNode parent, Folder folder) {
            foreach (Folder child in folder.Folders) {
                TreeNode node = new TreeNode(child.Name) { Tag = child };
                AddFolders(node, child);
                parent.Nodes.Add(node);
            }
        }

        private void SelectFolder(Folder folder) {
            foreach (TreeNode node in All(_folders.Nodes)) {
                if (node.Tag == folder) {
                    _selecting = true;
                    _folders.SelectedNode = node;
                    _selecting = false;
                }
            }
            ShowItems();
        }

        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes) {
            foreach (TreeNode node in nodes) {
                yield return node;
                foreach (TreeNode child in All(node.Nodes)) {
                    yield return child;
                }
            }
        }

        private void Folders_AfterSelect(object sender, TreeViewEventArgs e) {
            if (!_selecting && _host.Module != null && e.Node.Tag != _host.Explorer.CurrentFolder) {
                _host.SwitchFolder((Folder)e.Node.Tag);
                ShowItems();
            }
        }

        /// <summary>Fills the item list when the folder or its items changed, keeping the selection.</summary>
        private void ShowItems() {
            Folder folder = _host.Explorer.CurrentFolder;
            IList<StoredMessage> messages = folder != null ? folder.Messages : new StoredMessage[0];
            string shown = (folder != null ? folder.EntryID : string.Empty) + string.Concat(messages.Select(message => message.EntryID + message.UnRead)) + (folder != null && folder.Store.IsCached);
            if (shown == _shown) {
                return;
            }
            _shown = shown;
            HashSet<StoredMessage> selected = new HashSet<StoredMessage>(Selected());
            _items.BeginUpdate();
            _items.Items.Clear();
            foreach (StoredMessage message in messages) {
                ListViewItem item = new ListViewItem(new[] { message.SenderName ?? string.Empty, message.Subject ?? string.Empty, message.Date.ToString("g") }) { Tag = message };
                if (message.UnRead) {
                    item.Font = new Font(_items.Font, FontStyle.Bold);
                }
                item.Selected = selected.Contains(message);
                _items.Items.Add(item);
            }
            _items.EndUpdate();
            _host.Explorer.SetSelection(Selected());
            _status.Text = (folder != null ? folder.Store.Name + " \\ " + folder.Name : string.Empty) + " - " + messages.Count + " item(s)"
                + (folder != null && folder.Store.IsCached ? " - Exchange cached mode" : string.Empty);
        }

        private List<StoredMessage> Selected() {
            return _items.SelectedItems.Cast<ListViewItem>().Select(item => (StoredMessage)item.Tag).ToList();
        }

        private void Sync() {
            _controls.Sync();
            ShowItems();
        }

        private void SendReceive() {
            _host.Explorer.CommandBars.FindControl(1, 7095, null, null).Execute();
            ShowItems();
        }

        private void ContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e) {
            ContextMenuStrip menu = (ContextMenuStrip)sender;
            menu.Items.Clear();
            if (_controls != null) {
                _controls.FillContextMenu(menu.Items, _host.RibbonUI, _items.SelectedItems.Count);
            }
            // The menu holds only the add-in's items, unlike Outlook's item context menu with its
            // built-in commands, so when the add-in adds nothing the menu does not open at all.
            e.Cancel = menu.Items.Count == 0;
        }

        private void OpenInspector() {
            if (_items.FocusedItem == null || _host.Module == null) {
                return;
            }
            if (!_readRibbonCreated) {
                _readRibbonCreated = true;
                _host.Module.RaiseRibbonBeforeCreate("Microsoft.Outlook.Mail.Read");
            }
            new InspectorForm(_host, (StoredMessage)_items.FocusedItem.Tag).Show(this);
        }
    }

    /// <summary>Outlook's inspector window for one item, with the add-in's read ribbon.</summary>
    public sealed class InspectorForm : Form {
        private readonly AddinHost _host;
        private readonly Inspector _inspector;
        private readonly AddinControls _controls;
        private readonly Timer _timer = new Timer { Interval = 250 };

        public InspectorForm(AddinHost host, StoredMessage message) {
            _host = host;
            _inspector = new Inspector(host.Application, message);
            _inspector.Closed += (sender, e) => {
                if (IsHandleCreated && !IsDisposed) {
                    BeginInvoke(new MethodInvoker(Close));
                }
            };
            Text = (message.Subject ?? string.Empty) + " - Message";
            Size = new Size(720, 480);
            TextBox body = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Text = message.Body ?? string.Empty };
            Label header = new Label {
                Dock = DockStyle.Top,
                Height = 54,
                Text = "From:\t" + message.SenderName + " <" + message.SenderSmtpAddress + ">\nTo:\t" + string.Join("; ", message.Recipients) + "\nSubject:\t" + message.Subject
            };
            FlowLayoutPanel ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false };
            _controls = new AddinControls(host.Module.GetContainer());
            // Below version 12 the inspector shows none of the add-in's controls, while Outlook's
            // inspector windows of those versions had command bars.
            if (host.RibbonUI || new Version(host.HostVersion).Major == 12) {
                foreach (ToolStrip strip in _controls.RibbonGroups(ADXRibbons.msrOutlookMailRead)) {
                    AddinControls.Layout(strip);
                    ribbon.Controls.Add(strip);
                }
            }
            Controls.Add(body);
            Controls.Add(header);
            Controls.Add(ribbon);
            _timer.Tick += (sender, e) => _controls.Sync();
            _timer.Start();
        }

        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            _inspector.WindowHandle = Handle;
        }

        /// <summary>A new inspector is the active one, also where no window manager activates its window.</summary>
        protected override void OnShown(EventArgs e) {
            base.OnShown(e);
            _host.Application.CurrentInspector = _inspector;
        }

        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            _host.Application.CurrentInspector = _inspector;
        }

        protected override void OnFormClosed(FormClosedEventArgs e) {
            _timer.Stop();
            if (_host.Application.CurrentInspector == _inspector) {
                _host.Application.CurrentInspector = null;
            }
            base.OnFormClosed(e);
        }
    }
}
