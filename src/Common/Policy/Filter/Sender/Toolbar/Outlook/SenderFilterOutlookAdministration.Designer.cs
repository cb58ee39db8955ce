using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls;
using PellaLor.Common.Windows.Controls;

namespace PellaLor.Common.Policy.Filter.Sender.Toolbar.Outlook
{
    public partial class SenderFilterOutlookAdministration
    {
		private IContainer components = null;

		#region _tabPageWhitelist

		#region Controls

		private TabControl _tabMain;
		private TabPage _tabPageWhitelist;
		private TabPage _tabPageBlacklist;
		private TabPage _tabPageHelp;

		// Whitelist

		private SplitContainer _splitWhitelist;

		// Whitelist :: Emails

		private GroupBox _grpWhitelistEmails;
		private LinkLabel _lnkWhitelistEmailsExport;
		private LinkLabel _lnkWhitelistEmailsImport;
		private GlassButton _btnWhitelistEmailsRemove;
		private GlassButton _btnWhitelistEmailAdd;
		private ListBox _lstWhitelistEmails;
		private TextBox _txtWhitelistEmail;
		private Label _lblWhitelistNewEmailAddresstoAdd;

		// Whitelist :: Domains

		private GroupBox _grpWhitelistDomains;
		private LinkLabel _lnkWhitelistDomainsExport;
		private LinkLabel _lnkWhitelistDomainsImport;
		private GlassButton _btnWhitelistDomainsRemove;
		private GlassButton _btnWhitelistDomainAdd;
		private ListBox _lstWhitelistDomains;
		private TextBox _txtWhitelistDomain;
		private Label _lblWhitelistNewDomainToAdd;

		#endregion

		#endregion

		#region _tabPageBlacklist

		#region _controls

		// _Blacklist

		private SplitContainer _splitBlacklist;

		// _Blacklist :: Emails

		private GroupBox _grpBlacklistEmails;
		private LinkLabel _lnkBlacklistEmailsExport;
		private LinkLabel _lnkBlacklistEmailsImport;
		private GlassButton _btnBlacklistEmailsRemove;
		private GlassButton _btnBlacklistEmailAdd;
		private ListBox _lstBlacklistEmails;
		private TextBox _txtBlacklistEmail;
		private Label _lblBlacklistNewEmailAddressToAdd;

		// _Blacklist :: Domains

		private GroupBox _grpBlacklistDomains;
		private LinkLabel _lnkBlacklistDomainsExport;
		private LinkLabel _lnkBlacklistDomainsImport;
		private GlassButton _btnBlacklistDomainsRemove;
		private GlassButton _btnBlacklistDomainAdd;
		private ListBox _lstBlacklistDomains;
		private TextBox _txtBlacklistDomain;
		private Label _lblBlacklistNewDomainToAdd;

		#endregion

		#endregion

		private OpenFileDialog _dlgOpenFile;
		private SaveFileDialog _dlgSaveFile;
		private HtmlLabel _lblHelpDescription;

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region InitializeComponent

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._tabMain = new System.Windows.Forms.TabControl();
			this._tabPageWhitelist = new System.Windows.Forms.TabPage();
			this._splitWhitelist = new System.Windows.Forms.SplitContainer();
			this._grpWhitelistEmails = new System.Windows.Forms.GroupBox();
			this._lnkWhitelistEmailsExport = new System.Windows.Forms.LinkLabel();
			this._lnkWhitelistEmailsImport = new System.Windows.Forms.LinkLabel();
			this._btnWhitelistEmailsRemove = new PellaLor.Common.Windows.Controls.GlassButton();
			this._btnWhitelistEmailAdd = new PellaLor.Common.Windows.Controls.GlassButton();
			this._lstWhitelistEmails = new System.Windows.Forms.ListBox();
			this._txtWhitelistEmail = new System.Windows.Forms.TextBox();
			this._lblWhitelistNewEmailAddresstoAdd = new System.Windows.Forms.Label();
			this._grpWhitelistDomains = new System.Windows.Forms.GroupBox();
			this._lnkWhitelistDomainsExport = new System.Windows.Forms.LinkLabel();
			this._lnkWhitelistDomainsImport = new System.Windows.Forms.LinkLabel();
			this._btnWhitelistDomainsRemove = new PellaLor.Common.Windows.Controls.GlassButton();
			this._btnWhitelistDomainAdd = new PellaLor.Common.Windows.Controls.GlassButton();
			this._lstWhitelistDomains = new System.Windows.Forms.ListBox();
			this._txtWhitelistDomain = new System.Windows.Forms.TextBox();
			this._lblWhitelistNewDomainToAdd = new System.Windows.Forms.Label();
			this._tabPageBlacklist = new System.Windows.Forms.TabPage();
			this._splitBlacklist = new System.Windows.Forms.SplitContainer();
			this._grpBlacklistEmails = new System.Windows.Forms.GroupBox();
			this._lnkBlacklistEmailsExport = new System.Windows.Forms.LinkLabel();
			this._lnkBlacklistEmailsImport = new System.Windows.Forms.LinkLabel();
			this._btnBlacklistEmailsRemove = new PellaLor.Common.Windows.Controls.GlassButton();
			this._btnBlacklistEmailAdd = new PellaLor.Common.Windows.Controls.GlassButton();
			this._lstBlacklistEmails = new System.Windows.Forms.ListBox();
			this._txtBlacklistEmail = new System.Windows.Forms.TextBox();
			this._lblBlacklistNewEmailAddressToAdd = new System.Windows.Forms.Label();
			this._grpBlacklistDomains = new System.Windows.Forms.GroupBox();
			this._lnkBlacklistDomainsExport = new System.Windows.Forms.LinkLabel();
			this._lnkBlacklistDomainsImport = new System.Windows.Forms.LinkLabel();
			this._btnBlacklistDomainsRemove = new PellaLor.Common.Windows.Controls.GlassButton();
			this._btnBlacklistDomainAdd = new PellaLor.Common.Windows.Controls.GlassButton();
			this._lstBlacklistDomains = new System.Windows.Forms.ListBox();
			this._txtBlacklistDomain = new System.Windows.Forms.TextBox();
			this._lblBlacklistNewDomainToAdd = new System.Windows.Forms.Label();
			this._tabPageHelp = new System.Windows.Forms.TabPage();
			this._lblHelpDescription = new PellaLor.Common.Windows.Controls.HtmlLabel();
			this._dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
			this._dlgSaveFile = new System.Windows.Forms.SaveFileDialog();
			this._chkWhitelistEmailAddressOnUnblock = new System.Windows.Forms.CheckBox();
			this._tabMain.SuspendLayout();
			this._tabPageWhitelist.SuspendLayout();
			this._splitWhitelist.Panel1.SuspendLayout();
			this._splitWhitelist.Panel2.SuspendLayout();
			this._splitWhitelist.SuspendLayout();
			this._grpWhitelistEmails.SuspendLayout();
			this._grpWhitelistDomains.SuspendLayout();
			this._tabPageBlacklist.SuspendLayout();
			this._splitBlacklist.Panel1.SuspendLayout();
			this._splitBlacklist.Panel2.SuspendLayout();
			this._splitBlacklist.SuspendLayout();
			this._grpBlacklistEmails.SuspendLayout();
			this._grpBlacklistDomains.SuspendLayout();
			this._tabPageHelp.SuspendLayout();
			this.SuspendLayout();
			// 
			// _tabMain
			// 
			this._tabMain.Controls.Add(this._tabPageWhitelist);
			this._tabMain.Controls.Add(this._tabPageBlacklist);
			this._tabMain.Controls.Add(this._tabPageHelp);
			this._tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this._tabMain.Location = new System.Drawing.Point(0, 0);
			this._tabMain.Name = "_tabMain";
			this._tabMain.SelectedIndex = 0;
			this._tabMain.Size = new System.Drawing.Size(500, 460);
			this._tabMain.TabIndex = 0;
			// 
			// _tabPageWhitelist
			// 
			this._tabPageWhitelist.BackColor = System.Drawing.Color.Transparent;
			this._tabPageWhitelist.Controls.Add(this._splitWhitelist);
			this._tabPageWhitelist.Location = new System.Drawing.Point(4, 22);
			this._tabPageWhitelist.Name = "_tabPageWhitelist";
			this._tabPageWhitelist.Padding = new System.Windows.Forms.Padding(3);
			this._tabPageWhitelist.Size = new System.Drawing.Size(492, 434);
			this._tabPageWhitelist.TabIndex = 0;
			this._tabPageWhitelist.Text = "Whitelist";
			// 
			// _splitWhitelist
			// 
			this._splitWhitelist.Dock = System.Windows.Forms.DockStyle.Fill;
			this._splitWhitelist.IsSplitterFixed = true;
			this._splitWhitelist.Location = new System.Drawing.Point(3, 3);
			this._splitWhitelist.Name = "_splitWhitelist";
			this._splitWhitelist.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// _splitWhitelist.Panel1
			// 
			this._splitWhitelist.Panel1.Controls.Add(this._grpWhitelistEmails);
			// 
			// _splitWhitelist.Panel2
			// 
			this._splitWhitelist.Panel2.Controls.Add(this._grpWhitelistDomains);
			this._splitWhitelist.Size = new System.Drawing.Size(486, 428);
			this._splitWhitelist.SplitterDistance = 214;
			this._splitWhitelist.TabIndex = 0;
			// 
			// _grpWhitelistEmails
			// 
			this._grpWhitelistEmails.BackColor = System.Drawing.Color.Transparent;
			this._grpWhitelistEmails.Controls.Add(this._chkWhitelistEmailAddressOnUnblock);
			this._grpWhitelistEmails.Controls.Add(this._lnkWhitelistEmailsExport);
			this._grpWhitelistEmails.Controls.Add(this._lnkWhitelistEmailsImport);
			this._grpWhitelistEmails.Controls.Add(this._btnWhitelistEmailsRemove);
			this._grpWhitelistEmails.Controls.Add(this._btnWhitelistEmailAdd);
			this._grpWhitelistEmails.Controls.Add(this._lstWhitelistEmails);
			this._grpWhitelistEmails.Controls.Add(this._txtWhitelistEmail);
			this._grpWhitelistEmails.Controls.Add(this._lblWhitelistNewEmailAddresstoAdd);
			this._grpWhitelistEmails.Dock = System.Windows.Forms.DockStyle.Fill;
			this._grpWhitelistEmails.Location = new System.Drawing.Point(0, 0);
			this._grpWhitelistEmails.Name = "_grpWhitelistEmails";
			this._grpWhitelistEmails.Size = new System.Drawing.Size(486, 214);
			this._grpWhitelistEmails.TabIndex = 1;
			this._grpWhitelistEmails.TabStop = false;
			this._grpWhitelistEmails.Text = "Whitelist :: E-mail Addresses";
			// 
			// _lnkWhitelistEmailsExport
			// 
			this._lnkWhitelistEmailsExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._lnkWhitelistEmailsExport.AutoSize = true;
			this._lnkWhitelistEmailsExport.Location = new System.Drawing.Point(375, 11);
			this._lnkWhitelistEmailsExport.Name = "_lnkWhitelistEmailsExport";
			this._lnkWhitelistEmailsExport.Size = new System.Drawing.Size(37, 13);
			this._lnkWhitelistEmailsExport.TabIndex = 19;
			this._lnkWhitelistEmailsExport.TabStop = true;
			this._lnkWhitelistEmailsExport.Text = "Export";
			this._lnkWhitelistEmailsExport.VisitedLinkColor = System.Drawing.Color.Blue;
			this._lnkWhitelistEmailsExport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnExportLinkClicked);
			// 
			// _lnkWhitelistEmailsImport
			// 
			this._lnkWhitelistEmailsImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._lnkWhitelistEmailsImport.AutoSize = true;
			this._lnkWhitelistEmailsImport.Location = new System.Drawing.Point(323, 11);
			this._lnkWhitelistEmailsImport.Name = "_lnkWhitelistEmailsImport";
			this._lnkWhitelistEmailsImport.Size = new System.Drawing.Size(36, 13);
			this._lnkWhitelistEmailsImport.TabIndex = 20;
			this._lnkWhitelistEmailsImport.TabStop = true;
			this._lnkWhitelistEmailsImport.Text = "Import";
			this._lnkWhitelistEmailsImport.VisitedLinkColor = System.Drawing.Color.Blue;
			this._lnkWhitelistEmailsImport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnImportLinkClicked);
			// 
			// _btnWhitelistEmailsRemove
			// 
			this._btnWhitelistEmailsRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnWhitelistEmailsRemove.BackColor = System.Drawing.Color.LightGray;
			this._btnWhitelistEmailsRemove.ForeColor = System.Drawing.Color.Black;
			this._btnWhitelistEmailsRemove.Location = new System.Drawing.Point(401, 181);
			this._btnWhitelistEmailsRemove.Name = "_btnWhitelistEmailsRemove";
			this._btnWhitelistEmailsRemove.Size = new System.Drawing.Size(75, 23);
			this._btnWhitelistEmailsRemove.TabIndex = 3;
			this._btnWhitelistEmailsRemove.Tag = "";
			this._btnWhitelistEmailsRemove.Text = "Remove";
			this._btnWhitelistEmailsRemove.Click += new System.EventHandler(this.OnRemoveItemsButtonClicked);
			// 
			// _btnWhitelistEmailAdd
			// 
			this._btnWhitelistEmailAdd.BackColor = System.Drawing.Color.LightGray;
			this._btnWhitelistEmailAdd.ForeColor = System.Drawing.Color.Black;
			this._btnWhitelistEmailAdd.Location = new System.Drawing.Point(6, 63);
			this._btnWhitelistEmailAdd.Name = "_btnWhitelistEmailAdd";
			this._btnWhitelistEmailAdd.Size = new System.Drawing.Size(75, 23);
			this._btnWhitelistEmailAdd.TabIndex = 1;
			this._btnWhitelistEmailAdd.Tag = "";
			this._btnWhitelistEmailAdd.Text = "Add";
			this._btnWhitelistEmailAdd.Click += new System.EventHandler(this.OnAddItemButtonClicked);
			// 
			// _lstWhitelistEmails
			// 
			this._lstWhitelistEmails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this._lstWhitelistEmails.FormattingEnabled = true;
			this._lstWhitelistEmails.Location = new System.Drawing.Point(256, 33);
			this._lstWhitelistEmails.Name = "_lstWhitelistEmails";
			this._lstWhitelistEmails.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this._lstWhitelistEmails.Size = new System.Drawing.Size(220, 134);
			this._lstWhitelistEmails.Sorted = true;
			this._lstWhitelistEmails.TabIndex = 2;
			// 
			// _txtWhitelistEmail
			// 
			this._txtWhitelistEmail.Location = new System.Drawing.Point(6, 37);
			this._txtWhitelistEmail.Name = "_txtWhitelistEmail";
			this._txtWhitelistEmail.Size = new System.Drawing.Size(235, 20);
			this._txtWhitelistEmail.TabIndex = 0;
			this._txtWhitelistEmail.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTextBoxKeyDown);
			// 
			// _lblWhitelistNewEmailAddresstoAdd
			// 
			this._lblWhitelistNewEmailAddresstoAdd.AutoSize = true;
			this._lblWhitelistNewEmailAddresstoAdd.Location = new System.Drawing.Point(3, 20);
			this._lblWhitelistNewEmailAddresstoAdd.Name = "_lblWhitelistNewEmailAddresstoAdd";
			this._lblWhitelistNewEmailAddresstoAdd.Size = new System.Drawing.Size(135, 13);
			this._lblWhitelistNewEmailAddresstoAdd.TabIndex = 14;
			this._lblWhitelistNewEmailAddresstoAdd.Text = "New e-mail address to add:";
			// 
			// _grpWhitelistDomains
			// 
			this._grpWhitelistDomains.BackColor = System.Drawing.Color.Transparent;
			this._grpWhitelistDomains.Controls.Add(this._lnkWhitelistDomainsExport);
			this._grpWhitelistDomains.Controls.Add(this._lnkWhitelistDomainsImport);
			this._grpWhitelistDomains.Controls.Add(this._btnWhitelistDomainsRemove);
			this._grpWhitelistDomains.Controls.Add(this._btnWhitelistDomainAdd);
			this._grpWhitelistDomains.Controls.Add(this._lstWhitelistDomains);
			this._grpWhitelistDomains.Controls.Add(this._txtWhitelistDomain);
			this._grpWhitelistDomains.Controls.Add(this._lblWhitelistNewDomainToAdd);
			this._grpWhitelistDomains.Dock = System.Windows.Forms.DockStyle.Fill;
			this._grpWhitelistDomains.Location = new System.Drawing.Point(0, 0);
			this._grpWhitelistDomains.Name = "_grpWhitelistDomains";
			this._grpWhitelistDomains.Size = new System.Drawing.Size(486, 210);
			this._grpWhitelistDomains.TabIndex = 2;
			this._grpWhitelistDomains.TabStop = false;
			this._grpWhitelistDomains.Text = "Whitelist :: Domains";
			// 
			// _lnkWhitelistDomainsExport
			// 
			this._lnkWhitelistDomainsExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._lnkWhitelistDomainsExport.AutoSize = true;
			this._lnkWhitelistDomainsExport.Location = new System.Drawing.Point(375, 11);
			this._lnkWhitelistDomainsExport.Name = "_lnkWhitelistDomainsExport";
			this._lnkWhitelistDomainsExport.Size = new System.Drawing.Size(37, 13);
			this._lnkWhitelistDomainsExport.TabIndex = 19;
			this._lnkWhitelistDomainsExport.TabStop = true;
			this._lnkWhitelistDomainsExport.Text = "Export";
			this._lnkWhitelistDomainsExport.VisitedLinkColor = System.Drawing.Color.Blue;
			this._lnkWhitelistDomainsExport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnExportLinkClicked);
			// 
			// _lnkWhitelistDomainsImport
			// 
			this._lnkWhitelistDomainsImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._lnkWhitelistDomainsImport.AutoSize = true;
			this._lnkWhitelistDomainsImport.Location = new System.Drawing.Point(323, 11);
			this._lnkWhitelistDomainsImport.Name = "_lnkWhitelistDomainsImport";
			this._lnkWhitelistDomainsImport.Size = new System.Drawing.Size(36, 13);
			this._lnkWhitelistDomainsImport.TabIndex = 20;
			this._lnkWhitelistDomainsImport.TabStop = true;
			this._lnkWhitelistDomainsImport.Text = "Import";
			this._lnkWhitelistDomainsImport.VisitedLinkColor = System.Drawing.Color.Blue;
			this._lnkWhitelistDomainsImport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnImportLinkClicked);
			// 
			// _btnWhitelistDomainsRemove
			// 
			this._btnWhitelistDomainsRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnWhitelistDomainsRemove.BackColor = System.Drawing.Color.LightGray;
			this._btnWhitelistDomainsRemove.ForeColor = System.Drawing.Color.Black;
			this._btnWhitelistDomainsRemove.Location = new System.Drawing.Point(401, 179);
			this._btnWhitelistDomainsRemove.Name = "_btnWhitelistDomainsRemove";
			this._btnWhitelistDomainsRemove.Size = new System.Drawing.Size(75, 23);
			this._btnWhitelistDomainsRemove.TabIndex = 3;
			this._btnWhitelistDomainsRemove.Tag = "";
			this._btnWhitelistDomainsRemove.Text = "Remove";
			this._btnWhitelistDomainsRemove.Click += new System.EventHandler(this.OnRemoveItemsButtonClicked);
			// 
			// _btnWhitelistDomainAdd
			// 
			this._btnWhitelistDomainAdd.BackColor = System.Drawing.Color.LightGray;
			this._btnWhitelistDomainAdd.ForeColor = System.Drawing.Color.Black;
			this._btnWhitelistDomainAdd.Location = new System.Drawing.Point(6, 63);
			this._btnWhitelistDomainAdd.Name = "_btnWhitelistDomainAdd";
			this._btnWhitelistDomainAdd.Size = new System.Drawing.Size(75, 23);
			this._btnWhitelistDomainAdd.TabIndex = 1;
			this._btnWhitelistDomainAdd.Tag = "";
			this._btnWhitelistDomainAdd.Text = "Add";
			this._btnWhitelistDomainAdd.Click += new System.EventHandler(this.OnAddItemButtonClicked);
			// 
			// _lstWhitelistDomains
			// 
			this._lstWhitelistDomains.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this._lstWhitelistDomains.FormattingEnabled = true;
			this._lstWhitelistDomains.Location = new System.Drawing.Point(256, 33);
			this._lstWhitelistDomains.Name = "_lstWhitelistDomains";
			this._lstWhitelistDomains.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this._lstWhitelistDomains.Size = new System.Drawing.Size(220, 134);
			this._lstWhitelistDomains.Sorted = true;
			this._lstWhitelistDomains.TabIndex = 2;
			// 
			// _txtWhitelistDomain
			// 
			this._txtWhitelistDomain.Location = new System.Drawing.Point(6, 37);
			this._txtWhitelistDomain.Name = "_txtWhitelistDomain";
			this._txtWhitelistDomain.Size = new System.Drawing.Size(235, 20);
			this._txtWhitelistDomain.TabIndex = 0;
			this._txtWhitelistDomain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTextBoxKeyDown);
			// 
			// _lblWhitelistNewDomainToAdd
			// 
			this._lblWhitelistNewDomainToAdd.AutoSize = true;
			this._lblWhitelistNewDomainToAdd.Location = new System.Drawing.Point(3, 20);
			this._lblWhitelistNewDomainToAdd.Name = "_lblWhitelistNewDomainToAdd";
			this._lblWhitelistNewDomainToAdd.Size = new System.Drawing.Size(102, 13);
			this._lblWhitelistNewDomainToAdd.TabIndex = 14;
			this._lblWhitelistNewDomainToAdd.Text = "New domain to add:";
			// 
			// _tabPageBlacklist
			// 
			this._tabPageBlacklist.Controls.Add(this._splitBlacklist);
			this._tabPageBlacklist.Location = new System.Drawing.Point(4, 22);
			this._tabPageBlacklist.Name = "_tabPageBlacklist";
			this._tabPageBlacklist.Padding = new System.Windows.Forms.Padding(3);
			this._tabPageBlacklist.Size = new System.Drawing.Size(492, 434);
			this._tabPageBlacklist.TabIndex = 1;
			this._tabPageBlacklist.Text = "Blacklist";
			this._tabPageBlacklist.UseVisualStyleBackColor = true;
			// 
			// _splitBlacklist
			// 
			this._splitBlacklist.Dock = System.Windows.Forms.DockStyle.Fill;
			this._splitBlacklist.IsSplitterFixed = true;
			this._splitBlacklist.Location = new System.Drawing.Point(3, 3);
			this._splitBlacklist.Name = "_splitBlacklist";
			this._splitBlacklist.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// _splitBlacklist.Panel1
			// 
			this._splitBlacklist.Panel1.Controls.Add(this._grpBlacklistEmails);
			// 
			// _splitBlacklist.Panel2
			// 
			this._splitBlacklist.Panel2.Controls.Add(this._grpBlacklistDomains);
			this._splitBlacklist.Size = new System.Drawing.Size(486, 428);
			this._splitBlacklist.SplitterDistance = 214;
			this._splitBlacklist.TabIndex = 0;
			// 
			// _grpBlacklistEmails
			// 
			this._grpBlacklistEmails.BackColor = System.Drawing.Color.Transparent;
			this._grpBlacklistEmails.Controls.Add(this._lnkBlacklistEmailsExport);
			this._grpBlacklistEmails.Controls.Add(this._lnkBlacklistEmailsImport);
			this._grpBlacklistEmails.Controls.Add(this._btnBlacklistEmailsRemove);
			this._grpBlacklistEmails.Controls.Add(this._btnBlacklistEmailAdd);
			this._grpBlacklistEmails.Controls.Add(this._lstBlacklistEmails);
			this._grpBlacklistEmails.Controls.Add(this._txtBlacklistEmail);
			this._grpBlacklistEmails.Controls.Add(this._lblBlacklistNewEmailAddressToAdd);
			this._grpBlacklistEmails.Dock = System.Windows.Forms.DockStyle.Fill;
			this._grpBlacklistEmails.Location = new System.Drawing.Point(0, 0);
			this._grpBlacklistEmails.Name = "_grpBlacklistEmails";
			this._grpBlacklistEmails.Size = new System.Drawing.Size(486, 214);
			this._grpBlacklistEmails.TabIndex = 2;
			this._grpBlacklistEmails.TabStop = false;
			this._grpBlacklistEmails.Text = "Blacklist :: E-mail Addresses";
			// 
			// _lnkBlacklistEmailsExport
			// 
			this._lnkBlacklistEmailsExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._lnkBlacklistEmailsExport.AutoSize = true;
			this._lnkBlacklistEmailsExport.Location = new System.Drawing.Point(375, 11);
			this._lnkBlacklistEmailsExport.Name = "_lnkBlacklistEmailsExport";
			this._lnkBlacklistEmailsExport.Size = new System.Drawing.Size(37, 13);
			this._lnkBlacklistEmailsExport.TabIndex = 19;
			this._lnkBlacklistEmailsExport.TabStop = true;
			this._lnkBlacklistEmailsExport.Text = "Export";
			this._lnkBlacklistEmailsExport.VisitedLinkColor = System.Drawing.Color.Blue;
			this._lnkBlacklistEmailsExport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnExportLinkClicked);
			// 
			// _lnkBlacklistEmailsImport
			// 
			this._lnkBlacklistEmailsImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._lnkBlacklistEmailsImport.AutoSize = true;
			this._lnkBlacklistEmailsImport.Location = new System.Drawing.Point(323, 11);
			this._lnkBlacklistEmailsImport.Name = "_lnkBlacklistEmailsImport";
			this._lnkBlacklistEmailsImport.Size = new System.Drawing.Size(36, 13);
			this._lnkBlacklistEmailsImport.TabIndex = 20;
			this._lnkBlacklistEmailsImport.TabStop = true;
			this._lnkBlacklistEmailsImport.Text = "Import";
			this._lnkBlacklistEmailsImport.VisitedLinkColor = System.Drawing.Color.Blue;
			this._lnkBlacklistEmailsImport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnImportLinkClicked);
			// 
			// _btnBlacklistEmailsRemove
			// 
			this._btnBlacklistEmailsRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnBlacklistEmailsRemove.BackColor = System.Drawing.Color.LightGray;
			this._btnBlacklistEmailsRemove.ForeColor = System.Drawing.Color.Black;
			this._btnBlacklistEmailsRemove.Location = new System.Drawing.Point(401, 181);
			this._btnBlacklistEmailsRemove.Name = "_btnBlacklistEmailsRemove";
			this._btnBlacklistEmailsRemove.Size = new System.Drawing.Size(75, 23);
			this._btnBlacklistEmailsRemove.TabIndex = 3;
			this._btnBlacklistEmailsRemove.Tag = "";
			this._btnBlacklistEmailsRemove.Text = "Remove";
			this._btnBlacklistEmailsRemove.Click += new System.EventHandler(this.OnRemoveItemsButtonClicked);
			// 
			// _btnBlacklistEmailAdd
			// 
			this._btnBlacklistEmailAdd.BackColor = System.Drawing.Color.LightGray;
			this._btnBlacklistEmailAdd.ForeColor = System.Drawing.Color.Black;
			this._btnBlacklistEmailAdd.Location = new System.Drawing.Point(6, 63);
			this._btnBlacklistEmailAdd.Name = "_btnBlacklistEmailAdd";
			this._btnBlacklistEmailAdd.Size = new System.Drawing.Size(75, 23);
			this._btnBlacklistEmailAdd.TabIndex = 1;
			this._btnBlacklistEmailAdd.Tag = "";
			this._btnBlacklistEmailAdd.Text = "Add";
			this._btnBlacklistEmailAdd.Click += new System.EventHandler(this.OnAddItemButtonClicked);
			// 
			// _lstBlacklistEmails
			// 
			this._lstBlacklistEmails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this._lstBlacklistEmails.FormattingEnabled = true;
			this._lstBlacklistEmails.Location = new System.Drawing.Point(256, 33);
			this._lstBlacklistEmails.Name = "_lstBlacklistEmails";
			this._lstBlacklistEmails.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this._lstBlacklistEmails.Size = new System.Drawing.Size(220, 134);
			this._lstBlacklistEmails.Sorted = true;
			this._lstBlacklistEmails.TabIndex = 2;
			// 
			// _txtBlacklistEmail
			// 
			this._txtBlacklistEmail.Location = new System.Drawing.Point(6, 37);
			this._txtBlacklistEmail.Name = "_txtBlacklistEmail";
			this._txtBlacklistEmail.Size = new System.Drawing.Size(235, 20);
			this._txtBlacklistEmail.TabIndex = 0;
			this._txtBlacklistEmail.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTextBoxKeyDown);
			// 
			// _lblBlacklistNewEmailAddressToAdd
			// 
			this._lblBlacklistNewEmailAddressToAdd.AutoSize = true;
			this._lblBlacklistNewEmailAddressToAdd.Location = new System.Drawing.Point(3, 20);
			this._lblBlacklistNewEmailAddressToAdd.Name = "_lblBlacklistNewEmailAddressToAdd";
			this._lblBlacklistNewEmailAddressToAdd.Size = new System.Drawing.Size(135, 13);
			this._lblBlacklistNewEmailAddressToAdd.TabIndex = 14;
			this._lblBlacklistNewEmailAddressToAdd.Text = "New e-mail address to add:";
			// 
			// _grpBlacklistDomains
			// 
			this._grpBlacklistDomains.BackColor = System.Drawing.Color.Transparent;
			this._grpBlacklistDomains.Controls.Add(this._lnkBlacklistDomainsExport);
			this._grpBlacklistDomains.Controls.Add(this._lnkBlacklistDomainsImport);
			this._grpBlacklistDomains.Controls.Add(this._btnBlacklistDomainsRemove);
			this._grpBlacklistDomains.Controls.Add(this._btnBlacklistDomainAdd);
			this._grpBlacklistDomains.Controls.Add(this._lstBlacklistDomains);
			this._grpBlacklistDomains.Controls.Add(this._txtBlacklistDomain);
			this._grpBlacklistDomains.Controls.Add(this._lblBlacklistNewDomainToAdd);
			this._grpBlacklistDomains.Dock = System.Windows.Forms.DockStyle.Fill;
			this._grpBlacklistDomains.Location = new System.Drawing.Point(0, 0);
			this._grpBlacklistDomains.Name = "_grpBlacklistDomains";
			this._grpBlacklistDomains.Size = new System.Drawing.Size(486, 210);
			this._grpBlacklistDomains.TabIndex = 3;
			this._grpBlacklistDomains.TabStop = false;
			this._grpBlacklistDomains.Text = "Blacklist :: Domains";
			// 
			// _lnkBlacklistDomainsExport
			// 
			this._lnkBlacklistDomainsExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._lnkBlacklistDomainsExport.AutoSize = true;
			this._lnkBlacklistDomainsExport.Location = new System.Drawing.Point(375, 11);
			this._lnkBlacklistDomainsExport.Name = "_lnkBlacklistDomainsExport";
			this._lnkBlacklistDomainsExport.Size = new System.Drawing.Size(37, 13);
			this._lnkBlacklistDomainsExport.TabIndex = 19;
			this._lnkBlacklistDomainsExport.TabStop = true;
			this._lnkBlacklistDomainsExport.Text = "Export";
			this._lnkBlacklistDomainsExport.VisitedLinkColor = System.Drawing.Color.Blue;
			this._lnkBlacklistDomainsExport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnExportLinkClicked);
			// 
			// _lnkBlacklistDomainsImport
			// 
			this._lnkBlacklistDomainsImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._lnkBlacklistDomainsImport.AutoSize = true;
			this._lnkBlacklistDomainsImport.Location = new System.Drawing.Point(323, 11);
			this._lnkBlacklistDomainsImport.Name = "_lnkBlacklistDomainsImport";
			this._lnkBlacklistDomainsImport.Size = new System.Drawing.Size(36, 13);
			this._lnkBlacklistDomainsImport.TabIndex = 20;
			this._lnkBlacklistDomainsImport.TabStop = true;
			this._lnkBlacklistDomainsImport.Text = "Import";
			this._lnkBlacklistDomainsImport.VisitedLinkColor = System.Drawing.Color.Blue;
			this._lnkBlacklistDomainsImport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnImportLinkClicked);
			// 
			// _btnBlacklistDomainsRemove
			// 
			this._btnBlacklistDomainsRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnBlacklistDomainsRemove.BackColor = System.Drawing.Color.LightGray;
			this._btnBlacklistDomainsRemove.ForeColor = System.Drawing.Color.Black;
			this._btnBlacklistDomainsRemove.Location = new System.Drawing.Point(401, 179);
			this._btnBlacklistDomainsRemove.Name = "_btnBlacklistDomainsRemove";
			this._btnBlacklistDomainsRemove.Size = new System.Drawing.Size(75, 23);
			this._btnBlacklistDomainsRemove.TabIndex = 3;
			this._btnBlacklistDomainsRemove.Tag = "";
			this._btnBlacklistDomainsRemove.Text = "Remove";
			this._btnBlacklistDomainsRemove.Click += new System.EventHandler(this.OnRemoveItemsButtonClicked);
			// 
			// _btnBlacklistDomainAdd
			// 
			this._btnBlacklistDomainAdd.BackColor = System.Drawing.Color.LightGray;
			this._btnBlacklistDomainAdd.ForeColor = System.Drawing.Color.Black;
			this._btnBlacklistDomainAdd.Location = new System.Drawing.Point(6, 63);
			this._btnBlacklistDomainAdd.Name = "_btnBlacklistDomainAdd";
			this._btnBlacklistDomainAdd.Size = new System.Drawing.Size(75, 23);
			this._btnBlacklistDomainAdd.TabIndex = 1;
			this._btnBlacklistDomainAdd.Tag = "";
			this._btnBlacklistDomainAdd.Text = "Add";
			this._btnBlacklistDomainAdd.Click += new System.EventHandler(this.OnAddItemButtonClicked);
			// 
			// _lstBlacklistDomains
			// 
			this._lstBlacklistDomains.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this._lstBlacklistDomains.FormattingEnabled = true;
			this._lstBlacklistDomains.Location = new System.Drawing.Point(256, 33);
			this._lstBlacklistDomains.Name = "_lstBlacklistDomains";
			this._lstBlacklistDomains.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this._lstBlacklistDomains.Size = new System.Drawing.Size(220, 134);
			this._lstBlacklistDomains.Sorted = true;
			this._lstBlacklistDomains.TabIndex = 2;
			// 
			// _txtBlacklistDomain
			// 
			this._txtBlacklistDomain.Location = new System.Drawing.Point(6, 37);
			this._txtBlacklistDomain.Name = "_txtBlacklistDomain";
			this._txtBlacklistDomain.Size = new System.Drawing.Size(235, 20);
			this._txtBlacklistDomain.TabIndex = 0;
			this._txtBlacklistDomain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTextBoxKeyDown);
			// 
			// _lblBlacklistNewDomainToAdd
			// 
			this._lblBlacklistNewDomainToAdd.AutoSize = true;
			this._lblBlacklistNewDomainToAdd.Location = new System.Drawing.Point(3, 20);
			this._lblBlacklistNewDomainToAdd.Name = "_lblBlacklistNewDomainToAdd";
			this._lblBlacklistNewDomainToAdd.Size = new System.Drawing.Size(102, 13);
			this._lblBlacklistNewDomainToAdd.TabIndex = 14;
			this._lblBlacklistNewDomainToAdd.Text = "New domain to add:";
			// 
			// _tabPageHelp
			// 
			this._tabPageHelp.Controls.Add(this._lblHelpDescription);
			this._tabPageHelp.Location = new System.Drawing.Point(4, 22);
			this._tabPageHelp.Name = "_tabPageHelp";
			this._tabPageHelp.Padding = new System.Windows.Forms.Padding(10);
			this._tabPageHelp.Size = new System.Drawing.Size(492, 434);
			this._tabPageHelp.TabIndex = 2;
			this._tabPageHelp.Text = "Help";
			this._tabPageHelp.UseVisualStyleBackColor = true;
			// 
			// _lblHelpDescription
			// 
			this._lblHelpDescription.Dock = System.Windows.Forms.DockStyle.Fill;
			this._lblHelpDescription.Location = new System.Drawing.Point(10, 10);
			this._lblHelpDescription.Name = "_lblHelpDescription";
			this._lblHelpDescription.Size = new System.Drawing.Size(472, 414);
			this._lblHelpDescription.TabIndex = 0;
			// 
			// _chkWhitelistEmailAddressOnUnblock
			// 
			this._chkWhitelistEmailAddressOnUnblock.AutoSize = true;
			this._chkWhitelistEmailAddressOnUnblock.Location = new System.Drawing.Point(7, 181);
			this._chkWhitelistEmailAddressOnUnblock.Name = "_chkWhitelistEmailAddressOnUnblock";
			this._chkWhitelistEmailAddressOnUnblock.Size = new System.Drawing.Size(192, 17);
			this._chkWhitelistEmailAddressOnUnblock.TabIndex = 21;
			this._chkWhitelistEmailAddressOnUnblock.Text = "Whitelist e-mail address on unblock";
			this._chkWhitelistEmailAddressOnUnblock.UseVisualStyleBackColor = true;
			this._chkWhitelistEmailAddressOnUnblock.Click += delegate { DataChanged = true; };
			// 
			// SenderFilterOutlookAdministration
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._tabMain);
			this.Name = "SenderFilterOutlookAdministration";
			this.Size = new System.Drawing.Size(500, 460);
			this._tabMain.ResumeLayout(false);
			this._tabPageWhitelist.ResumeLayout(false);
			this._splitWhitelist.Panel1.ResumeLayout(false);
			this._splitWhitelist.Panel2.ResumeLayout(false);
			this._splitWhitelist.ResumeLayout(false);
			this._grpWhitelistEmails.ResumeLayout(false);
			this._grpWhitelistEmails.PerformLayout();
			this._grpWhitelistDomains.ResumeLayout(false);
			this._grpWhitelistDomains.PerformLayout();
			this._tabPageBlacklist.ResumeLayout(false);
			this._splitBlacklist.Panel1.ResumeLayout(false);
			this._splitBlacklist.Panel2.ResumeLayout(false);
			this._splitBlacklist.ResumeLayout(false);
			this._grpBlacklistEmails.ResumeLayout(false);
			this._grpBlacklistEmails.PerformLayout();
			this._grpBlacklistDomains.ResumeLayout(false);
			this._grpBlacklistDomains.PerformLayout();
			this._tabPageHelp.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		#endregion

		private CheckBox _chkWhitelistEmailAddressOnUnblock;
    }
}
