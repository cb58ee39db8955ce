using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Outlook;
using AddinExpress.MSO;
using AddinExpress.ToolbarControls;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Interop.Win32;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime.Mapi;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Process;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook.Controls;
using PellaLor.Common.Reflection;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Toolbar.Outlook;
using PellaLor.Enterprise.Toolbar.Outlook.Mailbox;
using PellaLor.Enterprise.Toolbar.Outlook.Mailbox.Redemption;
using PellaLor.Exchange.Platform.Exchange.Client.Redemption;
using PellaLor.Exchange.Toolbar.Outlook.Mailbox;
using PellaLor.Exchange.Toolbar.Outlook.Resources;
using PellaLor.Exchange.Toolbar.Outlook.Resources.Text;
using PellaLor.Exchange.Toolbar.Outlook.UI;
using Exception=System.Exception;

namespace PellaLor.Exchange.Toolbar.Outlook
{
	/// <summary>
	/// COM registration data for the add-in class: the fixed Guid and ProgId are the identity
	/// written by AddinRegister and removed by AddinUnregister, so changing either makes Outlook
	/// treat it as a different add-in and leaves the old registration behind.
	/// </summary>
	[ComVisible(true)]
	[Guid("E6DD49AA-6DA1-423B-BE32-DCC78930760F")]
	[ProgId("PellaLorExchangeToolbarOutlook.AddinModule")]
    public class AddinModule : ADXAddinModule, IAddinModule
	{
        /// <summary>
        /// Lock object for EnsureToolbarInitialization only. Several host events call that method
        /// and may overlap, and the lock keeps them from running the one-time setup twice.
        /// </summary>
        private readonly object SyncObject = new object();

        private const int WM_PAINT = 0x000F;
        /// <summary>
        /// Start of the private window-message range; 0x0400 is 1024, so the ids below run from
        /// 2024 (first-time send/receive box) to 2036 (cache-mode warning). Each id that
        /// AddinModule_OnSendMessage handles has its own branch there, so a new id needs both a
        /// constant and a matching branch.
        /// </summary>
        private const int WM_USER = 0x0400;
        private const int WM_SHOW_FIRST_TIME_SENDRECEIVEINFORMATION_MESSAGEBOX = WM_USER + 1000;
        /// <summary>
        /// Requests that AddinModule_OnSendMessage recompute the enabled state of every command
        /// from the current store and mailbox settings rather than from any value passed with the
        /// message.
        /// </summary>
        private const int WM_ENABLE_DISABLE_TOOLBAR = WM_USER + 1001;
        private const int WM_ENABLE_EVENTHANDLING = WM_USER + 1002;
        /// <summary>
        /// Posted by PerformSettingsSynchronization; the handler asks SettingsManager to check with
        /// the server.
        /// </summary>
        private const int WM_CHECK_WITH_SERVER_IF_ENABLED = WM_USER + 1003;
        private const int WM_MAIN_LOGO_CHANGED = WM_USER + 1004;
        private const int WM_UPDATE_AVAILABLE = WM_USER + 1005;
        private const int WM_WEB_PROXY_URL_CHANGED = WM_USER + 1006;
        private const int WM_SIMULATE_CLICK_ON_SENDRECEIVE = WM_USER + 1007;
        private const int WM_ADD_REDEMPTION_EVENTHANDLER_ONMESSAGECREATEDEX = WM_USER + 1008;
        /// <summary>
        /// The apply loop uses three ids together: START opens the progress dialog, APPLY reads one
        /// selected item per message and is re-posted until all are read, and STOP disposes the
        /// manager, which closes the dialog.
        /// </summary>
        private const int WM_APPLY_MAIL_ACTIONS_IN_EXPLORER_WINDOW = WM_USER + 1009;
        private const int WM_START_APPLY_MAIL_ACTIONS_IN_EXPLORER_WINDOW = WM_USER + 1010;
        private const int WM_STOP_APPLY_MAIL_ACTIONS_IN_EXPLORER_WINDOW = WM_USER + 1011;
        /// <summary>
        /// Posted from AddinModule_AddinStartupComplete so the cache-mode dialog opens from the
        /// message handler and not inside the startup event.
        /// </summary>
        private const int WM_SHOW_CACHE_MODE_WARNING = WM_USER + 1012;

        /// <summary>
        /// Set once AddinModule_InitializeImageLists has filled _imgList16x16, so that the ribbon
        /// callback and initialization can both call it without adding the images twice.
        /// </summary>
        private bool _imageListInitialized;
        /// <summary>
        /// Positions of each icon in _imgList16x16. Each one is captured as Images.Count just
        /// before its image is added, so they are valid only after AddinModule_InitializeImageLists
        /// has run.
        /// </summary>
        private int _blockIconIdx;
        private int _unblockIconIdx;
        private int _configurationIconIdx;
        private int _emptyPellaLorFolderIconIdx;
        private int _whitelistEmailAddressIconIdx;
        private int _whitelistDomainIconIdx;
        private int _blacklistEmailAddressIconIdx;
        private int _blacklistDomainIconIdx;
        private int _openAdministrationModuleIconIdx;

        /// <summary>
        /// Classic (command bar) context menu and its buttons; they share click handlers with the
        /// command-bar "More" buttons, and the handler tells them apart by comparing the sender.
        /// </summary>
        private ADXContextMenu _adxContextMenu;
        private ADXCommandBarButton _adxContextMenuBtnWhitelistEmailAddress;
        private ADXCommandBarButton _adxContextMenuBtnWhitelistDomain;
        private ADXCommandBarButton _adxContextMenuBtnBlacklistEmailAddress;
        private ADXCommandBarButton _adxContextMenuBtnBlacklistDomain;
        private ADXCommandBarPopup _adxContextMenuPellaLor;
        /// <summary>
        /// Ribbon context menu shown for a single mail item and for multiple selected items in the
        /// explorer; its buttons share handlers with the main and read ribbon buttons.
        /// </summary>
        private ADXRibbonContextMenu _adxRibbonContextMenu;
        private ADXRibbonMenu _adxRibbonContextMenuPellaLor;
        private ADXRibbonButton _adxRibbonContextMenuBtnWhitelistEmailAddress;
        private ADXRibbonButton _adxRibbonContextMenuBtnWhitelistDomain;
        private ADXRibbonButton _adxRibbonContextMenuBtnBlacklistEmailAddress;
        private ADXRibbonButton _adxRibbonContextMenuBtnBlacklistDomain;
        private ADXRibbonButton _adxRibbonBtnMainWhitelistEmailAddress;
        private ADXRibbonButton _adxRibbonBtnMainWhitelistDomain;
        private ADXRibbonButton _adxRibbonBtnMainBlacklistEmailAddress;
        private ADXRibbonButton _adxRibbonBtnMainBlacklistDomain;
        private ADXCommandBarButton _adxCmdBarBtnMainWhitelistEmailAddress;
        private ADXCommandBarButton _adxCmdBarBtnMainWhitelistDomain;
        private ADXCommandBarButton _adxCmdBarBtnMainBlacklistEmailAddress;
        private ADXCommandBarButton _adxCmdBarBtnMainBlacklistDomain;
        private ADXRibbonButton _adxRibbonBtnMailReadWhitelistEmailAddress;
        private ADXRibbonButton _adxRibbonBtnMailReadWhitelistDomain;
        private ADXRibbonButton _adxRibbonBtnMailReadBlacklistEmailAddress;
        private ADXRibbonButton _adxRibbonBtnMailReadBlacklistDomain;
        private ADXRibbonButton _adxRibbonBtnMainAdministrationModule;
        private ADXCommandBarButton _adxCmdBarBtnMainAdministrationModule;
        private ADXRibbonButton _adxRibbonBtnMailReadAdministrationModule;
        /// <summary>
        /// Add-in Express wrapper over Outlook application events; only ExplorerBeforeFolderSwitch
        /// is wired, and it feeds folder changes to SettingsManager.
        /// </summary>
        private ADXOutlookAppEvents _adxOutlookEvents;
        private ADXCommandBarButton _adxContextMenuBtnDumpEML;
        private ADXRibbonButton _adxRibbonContextMenuBtnDumpEML;
        private ADXCommandBarButton _adxContextMenuBtnAnalyze;
        private ADXRibbonButton _adxRibbonContextMenuBtnAnalyze;
        /// <summary>
        /// Static reference to a Redemption MAPIUtils object created during initialization and held
        /// for the add-in's lifetime; Dispose releases it as a COM object.
        /// </summary>
        private static object _fixForIssueInOutlook;

        /// <summary>
        /// Runs the designer setup, then overrides the placeholder AddinName set there with the
        /// configured product name.
        /// </summary>
        public AddinModule()
		{
			// It is mandatory to call InitializeComponent in the constructor.
			InitializeComponent();
            
            AddinName = AddinConfiguration.ProductName;
            // The Redemption DLL path has to be set before any RedemptionLoader.new_ call;
            // EnsureToolbarInitialization and the sender-address readers all create Redemption
            // objects through the loader.
            RedemptionLoader.SetRedemptionDllPath(AddinConfiguration.AssemblyPath);
		}

        #region Component Designer generated code
		/// <summary>
		/// Cached result of HostVersionType. It stays Unknown until a version string is recognised,
		/// so an unrecognised host is probed again, and logged again, on every read.
		/// </summary>
		private HostVersionEnum _hostVersion = HostVersionEnum.Unknown;
        private ADXRibbonTab _adxMainRibbonTab;
        private ADXRibbonGroup _adxMainRibbonGroup;
        private ADXRibbonButton _adxRibbonBtnMainBlock;
        /// <summary>
        /// Shared 16x16 image list for ribbon and command-bar buttons. It is filled at run time
        /// from resource files, not in the designer, and is disposed in Dispose.
        /// </summary>
        private System.Windows.Forms.ImageList _imgList16x16;
        private ADXRibbonButton _adxRibbonBtnMainUnblock;
        private ADXRibbonMenu _adxRibbonMenuMainMore;
        /// <summary>
        /// Classic explorer command bar, used for mail and post folders. It is hidden on Outlook
        /// 2010 and later and shown with the logo and icons on 2000 to 2007.
        /// </summary>
        private ADXOlExplorerCommandBar _adxCmdBarMain;
        private ADXCommandBarAdvancedControl _adxCmdBarMainLogoWrapper;
        private ADXCommandBarButton _adxCmdBarBtnMainBlock;
        private ADXCommandBarButton _adxCmdBarBtnMainUnblock;
        private ADXCommandBarPopup _adxCmdBarMainMore;
        private ADXOutlookControlAdapter _adxOutlookControlAdapter;
        /// <summary>
        /// Logo hosted on the classic command bar through _adxCmdBarMainLogoWrapper; clicking it
        /// opens the configured logo URL in a browser.
        /// </summary>
        private System.Windows.Forms.PictureBox _picMainLogo;
        private AddinExpress.MSO.ADXRibbonTab _adxMailReadRibbonTab;
        private AddinExpress.MSO.ADXRibbonGroup _adxMailReadRibbonGroup;
        private AddinExpress.MSO.ADXRibbonButton _adxRibbonBtnMailReadBlock;
        private AddinExpress.MSO.ADXRibbonButton _adxRibbonBtnMailReadUnblock;
        private AddinExpress.MSO.ADXRibbonMenu _adxRibbonMenuMailReadMore;
        private AddinExpress.MSO.ADXRibbonButton _adxRibbonBtnMailReadConfiguration;
        private AddinExpress.MSO.ADXRibbonButton _adxRibbonBtnMainConfiguration;
        private AddinExpress.MSO.ADXCommandBarButton _adxCmdBarBtnMainConfiguration;
        private AddinExpress.MSO.ADXRibbonButton _adxRibbonBtnMainEmptyPellaLor;
        private AddinExpress.MSO.ADXCommandBarButton _adxCmdBarBtnMainEmptyPellaLor;
        private AddinExpress.MSO.ADXRibbonButton _adxRibbonBtnMailReadEmptyPellaLor;
        /// <summary>
        /// Designer container that owns every ADX component created in InitializeComponent;
        /// GetContainer creates it on demand if it is still null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        
        /// <summary>
        /// Non-null only while an explorer multi-item apply is in progress. ApplyMailAction creates
        /// it, and it is cleared on the STOP message, on an exception in ApplyMailAction, or in
        /// Dispose; the message branches test it for null so a late APPLY or STOP after cleanup
        /// does nothing.
        /// </summary>
        private ApplyMailActionManager _applyMailActionManager;

        /// <summary>
        /// Designer-built component tree: an explorer ribbon group placed in TabMail after
        /// GroupMailDelete, a read-window group in TabReadMessage after GroupRespond, a temporary
        /// classic command bar with a logo, block/unblock and a More popup, a classic context menu,
        /// and a ribbon context menu for single and multiple mail items. Buttons with the same
        /// action on different surfaces share one handler, which tells them apart by sender. Every
        /// caption set here is replaced by SetTextResources, and visibility and images are set
        /// later in EnsureToolbarInitialization and AddinModule_OnRibbonBeforeCreate.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this._adxMainRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this._adxMainRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this._adxRibbonBtnMainBlock = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._imgList16x16 = new System.Windows.Forms.ImageList(this.components);
            this._adxRibbonBtnMainUnblock = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonMenuMainMore = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this._adxRibbonBtnMainWhitelistEmailAddress = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonBtnMainWhitelistDomain = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonBtnMainBlacklistEmailAddress = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonBtnMainBlacklistDomain = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonBtnMainEmptyPellaLor = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonBtnMainAdministrationModule = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonBtnMainConfiguration = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxCmdBarMain = new AddinExpress.MSO.ADXOlExplorerCommandBar(this.components);
            this._adxCmdBarMainLogoWrapper = new AddinExpress.MSO.ADXCommandBarAdvancedControl(this.components);
            this._picMainLogo = new System.Windows.Forms.PictureBox();
            this._adxCmdBarBtnMainBlock = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this._adxCmdBarBtnMainUnblock = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this._adxCmdBarMainMore = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this._adxCmdBarBtnMainWhitelistEmailAddress = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this._adxCmdBarBtnMainWhitelistDomain = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this._adxCmdBarBtnMainBlacklistEmailAddress = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this._adxCmdBarBtnMainBlacklistDomain = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this._adxCmdBarBtnMainEmptyPellaLor = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this._adxCmdBarBtnMainAdministrationModule = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this._adxCmdBarBtnMainConfiguration = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this._adxOutlookControlAdapter = new AddinExpress.ToolbarControls.ADXOutlookControlAdapter(this.components);
            this._adxMailReadRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this._adxMailReadRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this._adxRibbonBtnMailReadBlock = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonBtnMailReadUnblock = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonMenuMailReadMore = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this._adxRibbonBtnMailReadWhitelistEmailAddress = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonBtnMailReadWhitelistDomain = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonBtnMailReadBlacklistEmailAddress = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonBtnMailReadBlacklistDomain = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonBtnMailReadEmptyPellaLor = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonBtnMailReadAdministrationModule = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonBtnMailReadConfiguration = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxContextMenu = new AddinExpress.MSO.ADXContextMenu(this.components);
            this._adxContextMenuPellaLor = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this._adxContextMenuBtnWhitelistEmailAddress = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this._adxContextMenuBtnWhitelistDomain = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this._adxContextMenuBtnBlacklistEmailAddress = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this._adxContextMenuBtnBlacklistDomain = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this._adxContextMenuBtnDumpEML = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this._adxContextMenuBtnAnalyze = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this._adxRibbonContextMenu = new AddinExpress.MSO.ADXRibbonContextMenu(this.components);
            this._adxRibbonContextMenuPellaLor = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this._adxRibbonContextMenuBtnWhitelistEmailAddress = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonContextMenuBtnWhitelistDomain = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonContextMenuBtnBlacklistEmailAddress = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonContextMenuBtnBlacklistDomain = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonContextMenuBtnDumpEML = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxRibbonContextMenuBtnAnalyze = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this._adxOutlookEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._picMainLogo)).BeginInit();
            // 
            // _adxMainRibbonTab
            // 
            this._adxMainRibbonTab.Caption = "adxMainRibbonTab";
            this._adxMainRibbonTab.Controls.Add(this._adxMainRibbonGroup);
            this._adxMainRibbonTab.Id = "adxRibbonTab_825efc5b73d54ca2b383745dc3506820";
            this._adxMainRibbonTab.IdMso = "TabMail";
            this._adxMainRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // _adxMainRibbonGroup
            // 
            this._adxMainRibbonGroup.Caption = "PellaLor";
            this._adxMainRibbonGroup.Controls.Add(this._adxRibbonBtnMainBlock);
            this._adxMainRibbonGroup.Controls.Add(this._adxRibbonBtnMainUnblock);
            this._adxMainRibbonGroup.Controls.Add(this._adxRibbonMenuMainMore);
            this._adxMainRibbonGroup.Id = "adxRibbonGroup_c3a6ef4dfe3f4384b0080db4847a1d8e";
            this._adxMainRibbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxMainRibbonGroup.InsertAfterIdMso = "GroupMailDelete";
            this._adxMainRibbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // _adxRibbonBtnMainBlock
            // 
            this._adxRibbonBtnMainBlock.Caption = "Block";
            this._adxRibbonBtnMainBlock.Id = "adxRibbonButton_94765635e6894e5b85a9a2f7aaeb10d8";
            this._adxRibbonBtnMainBlock.ImageList = this._imgList16x16;
            this._adxRibbonBtnMainBlock.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMainBlock.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this._adxRibbonBtnMainBlock.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnBlock_OnClick);
            // 
            // _imgList16x16
            // 
            this._imgList16x16.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this._imgList16x16.ImageSize = new System.Drawing.Size(16, 16);
            this._imgList16x16.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // _adxRibbonBtnMainUnblock
            // 
            this._adxRibbonBtnMainUnblock.Caption = "Unblock";
            this._adxRibbonBtnMainUnblock.Id = "adxRibbonButton_380cb1fe212142c69c751bfce1f849ce";
            this._adxRibbonBtnMainUnblock.ImageList = this._imgList16x16;
            this._adxRibbonBtnMainUnblock.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMainUnblock.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this._adxRibbonBtnMainUnblock.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnUnblock_OnClick);
            // 
            // _adxRibbonMenuMainMore
            // 
            this._adxRibbonMenuMainMore.Caption = "More";
            this._adxRibbonMenuMainMore.Controls.Add(this._adxRibbonBtnMainWhitelistEmailAddress);
            this._adxRibbonMenuMainMore.Controls.Add(this._adxRibbonBtnMainWhitelistDomain);
            this._adxRibbonMenuMainMore.Controls.Add(this._adxRibbonBtnMainBlacklistEmailAddress);
            this._adxRibbonMenuMainMore.Controls.Add(this._adxRibbonBtnMainBlacklistDomain);
            this._adxRibbonMenuMainMore.Controls.Add(this._adxRibbonBtnMainEmptyPellaLor);
            this._adxRibbonMenuMainMore.Controls.Add(this._adxRibbonBtnMainAdministrationModule);
            this._adxRibbonMenuMainMore.Controls.Add(this._adxRibbonBtnMainConfiguration);
            this._adxRibbonMenuMainMore.Id = "adxRibbonMenu_16332d23843546f7b048aa7f61d72960";
            this._adxRibbonMenuMainMore.ImageList = this._imgList16x16;
            this._adxRibbonMenuMainMore.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonMenuMainMore.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // _adxRibbonBtnMainWhitelistEmailAddress
            // 
            this._adxRibbonBtnMainWhitelistEmailAddress.Caption = "Whitelist e-mail address";
            this._adxRibbonBtnMainWhitelistEmailAddress.Id = "adxRibbonButton_f25366f6262e42da9ae8127239569d14";
            this._adxRibbonBtnMainWhitelistEmailAddress.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMainWhitelistEmailAddress.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this._adxRibbonBtnMainWhitelistEmailAddress.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnWhitelistEmailAddress_OnClick);
            // 
            // _adxRibbonBtnMainWhitelistDomain
            // 
            this._adxRibbonBtnMainWhitelistDomain.Caption = "Whitelist domain";
            this._adxRibbonBtnMainWhitelistDomain.Id = "adxRibbonButton_8f5ed5e6b9fc4322881cc8659a625da5";
            this._adxRibbonBtnMainWhitelistDomain.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMainWhitelistDomain.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this._adxRibbonBtnMainWhitelistDomain.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnWhitelistDomain_OnClick);
            // 
            // _adxRibbonBtnMainBlacklistEmailAddress
            // 
            this._adxRibbonBtnMainBlacklistEmailAddress.Caption = "Blacklist e-mail address";
            this._adxRibbonBtnMainBlacklistEmailAddress.Id = "adxRibbonButton_499fb3309c054996a567dcc0442ead8d";
            this._adxRibbonBtnMainBlacklistEmailAddress.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMainBlacklistEmailAddress.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this._adxRibbonBtnMainBlacklistEmailAddress.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnBlacklistEmailAddress_OnClick);
            // 
            // _adxRibbonBtnMainBlacklistDomain
            // 
            this._adxRibbonBtnMainBlacklistDomain.Caption = "Blacklist domain";
            this._adxRibbonBtnMainBlacklistDomain.Id = "adxRibbonButton_2f5bfd8aab31427287d822d4d050a3e3";
            this._adxRibbonBtnMainBlacklistDomain.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMainBlacklistDomain.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this._adxRibbonBtnMainBlacklistDomain.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnBlacklistDomain_OnClick);
            // 
            // _adxRibbonBtnMainEmptyPellaLor
            // 
            this._adxRibbonBtnMainEmptyPellaLor.Caption = "Empty SPAM folder";
            this._adxRibbonBtnMainEmptyPellaLor.Id = "adxRibbonButton_413b4d8aef6b41da990e337b5c564563";
            this._adxRibbonBtnMainEmptyPellaLor.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMainEmptyPellaLor.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this._adxRibbonBtnMainEmptyPellaLor.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnEmptyPellaLor_OnClick);
            // 
            // _adxRibbonBtnMainAdministrationModule
            // 
            this._adxRibbonBtnMainAdministrationModule.Caption = "Open Administration Module";
            this._adxRibbonBtnMainAdministrationModule.Id = "adxRibbonButton_3181992b35904d648a74c6b6a9763d7d";
            this._adxRibbonBtnMainAdministrationModule.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMainAdministrationModule.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this._adxRibbonBtnMainAdministrationModule.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnMainOpenAdministrationModule_OnClick);
            // 
            // _adxRibbonBtnMainConfiguration
            // 
            this._adxRibbonBtnMainConfiguration.Caption = "Configuration";
            this._adxRibbonBtnMainConfiguration.Id = "adxRibbonButton_ba88058af08f4f4497fed051850d94e5";
            this._adxRibbonBtnMainConfiguration.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMainConfiguration.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this._adxRibbonBtnMainConfiguration.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnMainConfiguration_OnClick);
            // 
            // _adxCmdBarMain
            // 
            this._adxCmdBarMain.CommandBarName = "PellaLor";
            this._adxCmdBarMain.CommandBarTag = "59f77865-76ae-41e9-a993-fbb2ef33e56c";
            this._adxCmdBarMain.Controls.Add(this._adxCmdBarMainLogoWrapper);
            this._adxCmdBarMain.Controls.Add(this._adxCmdBarBtnMainBlock);
            this._adxCmdBarMain.Controls.Add(this._adxCmdBarBtnMainUnblock);
            this._adxCmdBarMain.Controls.Add(this._adxCmdBarMainMore);
            this._adxCmdBarMain.ItemTypes = AddinExpress.MSO.ADXOlExplorerItemTypes.olMail | AddinExpress.MSO.ADXOlExplorerItemTypes.olPost;
            this._adxCmdBarMain.Temporary = true;
            this._adxCmdBarMain.UpdateCounter = 6;
            // 
            // _adxCmdBarMainLogoWrapper
            // 
            this._adxCmdBarMainLogoWrapper.Control = this._picMainLogo;
            this._adxCmdBarMainLogoWrapper.ControlTag = "7be87f68-447b-44d4-9804-830974549b08";
            this._adxCmdBarMainLogoWrapper.Temporary = true;
            this._adxCmdBarMainLogoWrapper.UpdateCounter = 9;
            // 
            // _picMainLogo
            // 
            this._picMainLogo.BackColor = System.Drawing.Color.Transparent;
            this._picMainLogo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._picMainLogo.Cursor = System.Windows.Forms.Cursors.Hand;
            this._picMainLogo.InitialImage = ((System.Drawing.Image)(resources.GetObject("_picMainLogo.InitialImage")));
            this._picMainLogo.Location = new System.Drawing.Point(0, 0);
            this._picMainLogo.Name = "_picMainLogo";
            this._picMainLogo.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this._picMainLogo.Size = new System.Drawing.Size(80, 20);
            this._picMainLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this._picMainLogo.TabIndex = 0;
            this._picMainLogo.TabStop = false;
            this._picMainLogo.Click += new System.EventHandler(this._picMainLogo_Click);
            // 
            // _adxCmdBarBtnMainBlock
            // 
            this._adxCmdBarBtnMainBlock.BeginGroup = true;
            this._adxCmdBarBtnMainBlock.Caption = "Block";
            this._adxCmdBarBtnMainBlock.ControlTag = "89b14041-c44b-4456-aaa0-ec21e20f5d2b";
            this._adxCmdBarBtnMainBlock.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxCmdBarBtnMainBlock.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this._adxCmdBarBtnMainBlock.Temporary = true;
            this._adxCmdBarBtnMainBlock.UpdateCounter = 8;
            this._adxCmdBarBtnMainBlock.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.CmdBarBtnBlock_Click);
            // 
            // _adxCmdBarBtnMainUnblock
            // 
            this._adxCmdBarBtnMainUnblock.Caption = "Unblock";
            this._adxCmdBarBtnMainUnblock.ControlTag = "2b86702e-8d43-4d9b-ac41-385cabf3b185";
            this._adxCmdBarBtnMainUnblock.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxCmdBarBtnMainUnblock.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this._adxCmdBarBtnMainUnblock.Temporary = true;
            this._adxCmdBarBtnMainUnblock.UpdateCounter = 3;
            this._adxCmdBarBtnMainUnblock.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.CmdBarBtnUnblock_Click);
            // 
            // _adxCmdBarMainMore
            // 
            this._adxCmdBarMainMore.BeginGroup = true;
            this._adxCmdBarMainMore.Caption = "More";
            this._adxCmdBarMainMore.Controls.Add(this._adxCmdBarBtnMainWhitelistEmailAddress);
            this._adxCmdBarMainMore.Controls.Add(this._adxCmdBarBtnMainWhitelistDomain);
            this._adxCmdBarMainMore.Controls.Add(this._adxCmdBarBtnMainBlacklistEmailAddress);
            this._adxCmdBarMainMore.Controls.Add(this._adxCmdBarBtnMainBlacklistDomain);
            this._adxCmdBarMainMore.Controls.Add(this._adxCmdBarBtnMainEmptyPellaLor);
            this._adxCmdBarMainMore.Controls.Add(this._adxCmdBarBtnMainAdministrationModule);
            this._adxCmdBarMainMore.Controls.Add(this._adxCmdBarBtnMainConfiguration);
            this._adxCmdBarMainMore.ControlTag = "37a46190-027e-4d3c-9f21-b77c8a0b94d4";
            this._adxCmdBarMainMore.Temporary = true;
            this._adxCmdBarMainMore.UpdateCounter = 3;
            // 
            // _adxCmdBarBtnMainWhitelistEmailAddress
            // 
            this._adxCmdBarBtnMainWhitelistEmailAddress.Caption = "Whitelist e-mail address";
            this._adxCmdBarBtnMainWhitelistEmailAddress.ControlTag = "84075fc9-eed7-4ca7-9883-334fe31060b7";
            this._adxCmdBarBtnMainWhitelistEmailAddress.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxCmdBarBtnMainWhitelistEmailAddress.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this._adxCmdBarBtnMainWhitelistEmailAddress.Temporary = true;
            this._adxCmdBarBtnMainWhitelistEmailAddress.UpdateCounter = 5;
            this._adxCmdBarBtnMainWhitelistEmailAddress.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.BtnWhitelistEmailAddress_OnClick);
            // 
            // _adxCmdBarBtnMainWhitelistDomain
            // 
            this._adxCmdBarBtnMainWhitelistDomain.Caption = "Whitelist domain";
            this._adxCmdBarBtnMainWhitelistDomain.ControlTag = "1a665e4f-6d12-43e6-8e2e-d6642eb24fe8";
            this._adxCmdBarBtnMainWhitelistDomain.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxCmdBarBtnMainWhitelistDomain.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this._adxCmdBarBtnMainWhitelistDomain.Temporary = true;
            this._adxCmdBarBtnMainWhitelistDomain.UpdateCounter = 5;
            this._adxCmdBarBtnMainWhitelistDomain.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.BtnWhitelistDomain_OnClick);
            // 
            // _adxCmdBarBtnMainBlacklistEmailAddress
            // 
            this._adxCmdBarBtnMainBlacklistEmailAddress.Caption = "Blacklist e-mail address";
            this._adxCmdBarBtnMainBlacklistEmailAddress.ControlTag = "14ac6168-21de-4a3d-aba9-728e3f7392fa";
            this._adxCmdBarBtnMainBlacklistEmailAddress.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxCmdBarBtnMainBlacklistEmailAddress.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this._adxCmdBarBtnMainBlacklistEmailAddress.Temporary = true;
            this._adxCmdBarBtnMainBlacklistEmailAddress.UpdateCounter = 5;
            this._adxCmdBarBtnMainBlacklistEmailAddress.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.BtnBlacklistEmailAddress_OnClick);
            // 
            // _adxCmdBarBtnMainBlacklistDomain
            // 
            this._adxCmdBarBtnMainBlacklistDomain.Caption = "Blacklist domain";
            this._adxCmdBarBtnMainBlacklistDomain.ControlTag = "8b8454ad-e022-41d5-b075-f42a3f1e5afc";
            this._adxCmdBarBtnMainBlacklistDomain.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxCmdBarBtnMainBlacklistDomain.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this._adxCmdBarBtnMainBlacklistDomain.Temporary = true;
            this._adxCmdBarBtnMainBlacklistDomain.UpdateCounter = 5;
            this._adxCmdBarBtnMainBlacklistDomain.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.BtnBlacklistDomain_OnClick);
            // 
            // _adxCmdBarBtnMainEmptyPellaLor
            // 
            this._adxCmdBarBtnMainEmptyPellaLor.Caption = "Empty SPAM folder";
            this._adxCmdBarBtnMainEmptyPellaLor.ControlTag = "d4b4375e-4665-4a5d-bb18-eb869ca8e109";
            this._adxCmdBarBtnMainEmptyPellaLor.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxCmdBarBtnMainEmptyPellaLor.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this._adxCmdBarBtnMainEmptyPellaLor.Temporary = true;
            this._adxCmdBarBtnMainEmptyPellaLor.UpdateCounter = 6;
            this._adxCmdBarBtnMainEmptyPellaLor.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.CmdBarBtnEmptyPellaLor_Click);
            // 
            // _adxCmdBarBtnMainAdministrationModule
            // 
            this._adxCmdBarBtnMainAdministrationModule.Caption = "Open Administration Module";
            this._adxCmdBarBtnMainAdministrationModule.ControlTag = "c44c2683-fb33-492f-9ffd-c7fe556c8518";
            this._adxCmdBarBtnMainAdministrationModule.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxCmdBarBtnMainAdministrationModule.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this._adxCmdBarBtnMainAdministrationModule.Temporary = true;
            this._adxCmdBarBtnMainAdministrationModule.UpdateCounter = 5;
            this._adxCmdBarBtnMainAdministrationModule.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.CmdBarBtnAdministrationModule_Click);
            // 
            // _adxCmdBarBtnMainConfiguration
            // 
            this._adxCmdBarBtnMainConfiguration.Caption = "Configuration";
            this._adxCmdBarBtnMainConfiguration.ControlTag = "66079e9a-c799-44c7-8caf-095dcdc712ae";
            this._adxCmdBarBtnMainConfiguration.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxCmdBarBtnMainConfiguration.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this._adxCmdBarBtnMainConfiguration.Temporary = true;
            this._adxCmdBarBtnMainConfiguration.UpdateCounter = 6;
            this._adxCmdBarBtnMainConfiguration.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.CmdBarBtnConfiguration_Click);
            // 
            // _adxMailReadRibbonTab
            // 
            this._adxMailReadRibbonTab.Caption = "adxMailReadRibbonTab";
            this._adxMailReadRibbonTab.Controls.Add(this._adxMailReadRibbonGroup);
            this._adxMailReadRibbonTab.Id = "adxRibbonTab_854c914cb14b4f3090ae167f9f632a13";
            this._adxMailReadRibbonTab.IdMso = "TabReadMessage";
            this._adxMailReadRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookPostRead;
            // 
            // _adxMailReadRibbonGroup
            // 
            this._adxMailReadRibbonGroup.Caption = "PellaLor";
            this._adxMailReadRibbonGroup.Controls.Add(this._adxRibbonBtnMailReadBlock);
            this._adxMailReadRibbonGroup.Controls.Add(this._adxRibbonBtnMailReadUnblock);
            this._adxMailReadRibbonGroup.Controls.Add(this._adxRibbonMenuMailReadMore);
            this._adxMailReadRibbonGroup.Id = "adxRibbonGroup_3de16f0bab1a46a2aad4a56d9244246d";
            this._adxMailReadRibbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxMailReadRibbonGroup.InsertAfterIdMso = "GroupRespond";
            this._adxMailReadRibbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookPostRead;
            // 
            // _adxRibbonBtnMailReadBlock
            // 
            this._adxRibbonBtnMailReadBlock.Caption = "Block";
            this._adxRibbonBtnMailReadBlock.Id = "adxRibbonButton_7a43192d564e4e0ca154b91bc1d4cd62";
            this._adxRibbonBtnMailReadBlock.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMailReadBlock.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookPostRead;
            this._adxRibbonBtnMailReadBlock.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnBlock_OnClick);
            // 
            // _adxRibbonBtnMailReadUnblock
            // 
            this._adxRibbonBtnMailReadUnblock.Caption = "Unblock";
            this._adxRibbonBtnMailReadUnblock.Id = "adxRibbonButton_088f781696354152ad6fb0bb1cf849af";
            this._adxRibbonBtnMailReadUnblock.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMailReadUnblock.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookPostRead;
            this._adxRibbonBtnMailReadUnblock.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnUnblock_OnClick);
            // 
            // _adxRibbonMenuMailReadMore
            // 
            this._adxRibbonMenuMailReadMore.Caption = "More";
            this._adxRibbonMenuMailReadMore.Controls.Add(this._adxRibbonBtnMailReadWhitelistEmailAddress);
            this._adxRibbonMenuMailReadMore.Controls.Add(this._adxRibbonBtnMailReadWhitelistDomain);
            this._adxRibbonMenuMailReadMore.Controls.Add(this._adxRibbonBtnMailReadBlacklistEmailAddress);
            this._adxRibbonMenuMailReadMore.Controls.Add(this._adxRibbonBtnMailReadBlacklistDomain);
            this._adxRibbonMenuMailReadMore.Controls.Add(this._adxRibbonBtnMailReadEmptyPellaLor);
            this._adxRibbonMenuMailReadMore.Controls.Add(this._adxRibbonBtnMailReadAdministrationModule);
            this._adxRibbonMenuMailReadMore.Controls.Add(this._adxRibbonBtnMailReadConfiguration);
            this._adxRibbonMenuMailReadMore.Id = "adxRibbonMenu_9ecb0d2071f549c09f6fddfc41f94b40";
            this._adxRibbonMenuMailReadMore.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonMenuMailReadMore.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookPostRead;
            // 
            // _adxRibbonBtnMailReadWhitelistEmailAddress
            // 
            this._adxRibbonBtnMailReadWhitelistEmailAddress.Caption = "Whitelist e-mail address";
            this._adxRibbonBtnMailReadWhitelistEmailAddress.Id = "adxRibbonButton_f609c2f39b484443ab62c3d013051434";
            this._adxRibbonBtnMailReadWhitelistEmailAddress.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMailReadWhitelistEmailAddress.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookPostRead;
            this._adxRibbonBtnMailReadWhitelistEmailAddress.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnWhitelistEmailAddress_OnClick);
            // 
            // _adxRibbonBtnMailReadWhitelistDomain
            // 
            this._adxRibbonBtnMailReadWhitelistDomain.Caption = "Whitelist domain";
            this._adxRibbonBtnMailReadWhitelistDomain.Id = "adxRibbonButton_a2d6da86347e4abaa5c037adde701bdf";
            this._adxRibbonBtnMailReadWhitelistDomain.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMailReadWhitelistDomain.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookPostRead;
            this._adxRibbonBtnMailReadWhitelistDomain.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnWhitelistDomain_OnClick);
            // 
            // _adxRibbonBtnMailReadBlacklistEmailAddress
            // 
            this._adxRibbonBtnMailReadBlacklistEmailAddress.Caption = "Blacklist e-mail address";
            this._adxRibbonBtnMailReadBlacklistEmailAddress.Id = "adxRibbonButton_203d10380ef6489cb4e6aaedb5f951ee";
            this._adxRibbonBtnMailReadBlacklistEmailAddress.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMailReadBlacklistEmailAddress.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookPostRead;
            this._adxRibbonBtnMailReadBlacklistEmailAddress.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnBlacklistEmailAddress_OnClick);
            // 
            // _adxRibbonBtnMailReadBlacklistDomain
            // 
            this._adxRibbonBtnMailReadBlacklistDomain.Caption = "Blacklist domain";
            this._adxRibbonBtnMailReadBlacklistDomain.Id = "adxRibbonButton_a97bd93b15cb45cda69dbe235b7f7c44";
            this._adxRibbonBtnMailReadBlacklistDomain.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMailReadBlacklistDomain.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookPostRead;
            this._adxRibbonBtnMailReadBlacklistDomain.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnBlacklistDomain_OnClick);
            // 
            // _adxRibbonBtnMailReadEmptyPellaLor
            // 
            this._adxRibbonBtnMailReadEmptyPellaLor.Caption = "Empty SPAM folder";
            this._adxRibbonBtnMailReadEmptyPellaLor.Id = "adxRibbonButton_7648f11e796945feb252577c981a799c";
            this._adxRibbonBtnMailReadEmptyPellaLor.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMailReadEmptyPellaLor.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookPostRead;
            this._adxRibbonBtnMailReadEmptyPellaLor.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnEmptyPellaLor_OnClick);
            // 
            // _adxRibbonBtnMailReadAdministrationModule
            // 
            this._adxRibbonBtnMailReadAdministrationModule.Caption = "Open Administration Module";
            this._adxRibbonBtnMailReadAdministrationModule.Id = "adxRibbonButton_f09311633023439d91426d0ec3286a58";
            this._adxRibbonBtnMailReadAdministrationModule.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMailReadAdministrationModule.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookPostRead;
            this._adxRibbonBtnMailReadAdministrationModule.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnMailReadOpenAdministrationModule_OnClick);
            // 
            // _adxRibbonBtnMailReadConfiguration
            // 
            this._adxRibbonBtnMailReadConfiguration.Caption = "Configuration";
            this._adxRibbonBtnMailReadConfiguration.Id = "adxRibbonButton_81007a92679b4e64877d30c0ecbb4443";
            this._adxRibbonBtnMailReadConfiguration.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonBtnMailReadConfiguration.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookPostRead;
            this._adxRibbonBtnMailReadConfiguration.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnMailReadConfiguration_OnClick);
            // 
            // _adxContextMenu
            // 
            this._adxContextMenu.CommandBarName = "Context Menu";
            this._adxContextMenu.CommandBarTag = "2f18a742-9767-418e-aea0-7a9c4b012a5f";
            this._adxContextMenu.Controls.Add(this._adxContextMenuPellaLor);
            this._adxContextMenu.SupportedApp = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this._adxContextMenu.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this._adxContextMenu.Temporary = true;
            this._adxContextMenu.UpdateCounter = 8;
            // 
            // _adxContextMenuPellaLor
            // 
            this._adxContextMenuPellaLor.BeginGroup = true;
            this._adxContextMenuPellaLor.Caption = "PellaLor";
            this._adxContextMenuPellaLor.Controls.Add(this._adxContextMenuBtnWhitelistEmailAddress);
            this._adxContextMenuPellaLor.Controls.Add(this._adxContextMenuBtnWhitelistDomain);
            this._adxContextMenuPellaLor.Controls.Add(this._adxContextMenuBtnBlacklistEmailAddress);
            this._adxContextMenuPellaLor.Controls.Add(this._adxContextMenuBtnBlacklistDomain);
            this._adxContextMenuPellaLor.Controls.Add(this._adxContextMenuBtnDumpEML);
            this._adxContextMenuPellaLor.Controls.Add(this._adxContextMenuBtnAnalyze);
            this._adxContextMenuPellaLor.ControlTag = "02650638-8042-4551-9cbc-b71c5d4f2771";
            this._adxContextMenuPellaLor.Temporary = true;
            this._adxContextMenuPellaLor.UpdateCounter = 3;
            // 
            // _adxContextMenuBtnWhitelistEmailAddress
            // 
            this._adxContextMenuBtnWhitelistEmailAddress.Caption = "Whitelist e-mail address";
            this._adxContextMenuBtnWhitelistEmailAddress.ControlTag = "e7334889-3ecc-4a52-88ae-486f45695e1d";
            this._adxContextMenuBtnWhitelistEmailAddress.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxContextMenuBtnWhitelistEmailAddress.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this._adxContextMenuBtnWhitelistEmailAddress.Temporary = true;
            this._adxContextMenuBtnWhitelistEmailAddress.UpdateCounter = 7;
            this._adxContextMenuBtnWhitelistEmailAddress.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.BtnWhitelistEmailAddress_OnClick);
            // 
            // _adxContextMenuBtnWhitelistDomain
            // 
            this._adxContextMenuBtnWhitelistDomain.Caption = "Whitelist domain";
            this._adxContextMenuBtnWhitelistDomain.ControlTag = "b8e1814b-cd29-4de5-bbf8-2a4e11f8a057";
            this._adxContextMenuBtnWhitelistDomain.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxContextMenuBtnWhitelistDomain.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this._adxContextMenuBtnWhitelistDomain.Temporary = true;
            this._adxContextMenuBtnWhitelistDomain.UpdateCounter = 5;
            this._adxContextMenuBtnWhitelistDomain.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.BtnWhitelistDomain_OnClick);
            // 
            // _adxContextMenuBtnBlacklistEmailAddress
            // 
            this._adxContextMenuBtnBlacklistEmailAddress.Caption = "Blacklist e-mail address";
            this._adxContextMenuBtnBlacklistEmailAddress.ControlTag = "19834451-dfbb-487e-a901-2f43cc702a44";
            this._adxContextMenuBtnBlacklistEmailAddress.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxContextMenuBtnBlacklistEmailAddress.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this._adxContextMenuBtnBlacklistEmailAddress.Temporary = true;
            this._adxContextMenuBtnBlacklistEmailAddress.UpdateCounter = 5;
            this._adxContextMenuBtnBlacklistEmailAddress.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.BtnBlacklistEmailAddress_OnClick);
            // 
            // _adxContextMenuBtnBlacklistDomain
            // 
            this._adxContextMenuBtnBlacklistDomain.Caption = "Blacklist domain";
            this._adxContextMenuBtnBlacklistDomain.ControlTag = "9b13f86e-bd5d-4c87-b288-0ff109c0d9f5";
            this._adxContextMenuBtnBlacklistDomain.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxContextMenuBtnBlacklistDomain.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this._adxContextMenuBtnBlacklistDomain.Temporary = true;
            this._adxContextMenuBtnBlacklistDomain.UpdateCounter = 5;
            this._adxContextMenuBtnBlacklistDomain.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.BtnBlacklistDomain_OnClick);
            // 
            // _adxContextMenuBtnDumpEML
            // 
            this._adxContextMenuBtnDumpEML.Caption = "Dump as EML";
            this._adxContextMenuBtnDumpEML.ControlTag = "05ee3622-f95f-433b-a855-c17b06502da4";
            this._adxContextMenuBtnDumpEML.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxContextMenuBtnDumpEML.Temporary = true;
            this._adxContextMenuBtnDumpEML.UpdateCounter = 4;
            this._adxContextMenuBtnDumpEML.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.BtnDumpEML_OnClick);
            // 
            // _adxContextMenuBtnAnalyze
            // 
            this._adxContextMenuBtnAnalyze.Caption = "Analyze";
            this._adxContextMenuBtnAnalyze.ControlTag = "5b54d6c2-aa86-4c22-8072-2afe3fa97b37";
            this._adxContextMenuBtnAnalyze.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxContextMenuBtnAnalyze.Temporary = true;
            this._adxContextMenuBtnAnalyze.UpdateCounter = 5;
            this._adxContextMenuBtnAnalyze.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.BtnAnalyze_OnClick);
            // 
            // _adxRibbonContextMenu
            // 
            this._adxRibbonContextMenu.ContextMenuNames.AddRange(new string[] {
            "Outlook.Explorer.ContextMenuMailItem",
            "Outlook.Explorer.ContextMenuMultipleItems"});
            this._adxRibbonContextMenu.Controls.Add(this._adxRibbonContextMenuPellaLor);
            this._adxRibbonContextMenu.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // _adxRibbonContextMenuPellaLor
            // 
            this._adxRibbonContextMenuPellaLor.Caption = "PellaLor";
            this._adxRibbonContextMenuPellaLor.Controls.Add(this._adxRibbonContextMenuBtnWhitelistEmailAddress);
            this._adxRibbonContextMenuPellaLor.Controls.Add(this._adxRibbonContextMenuBtnWhitelistDomain);
            this._adxRibbonContextMenuPellaLor.Controls.Add(this._adxRibbonContextMenuBtnBlacklistEmailAddress);
            this._adxRibbonContextMenuPellaLor.Controls.Add(this._adxRibbonContextMenuBtnBlacklistDomain);
            this._adxRibbonContextMenuPellaLor.Controls.Add(this._adxRibbonContextMenuBtnDumpEML);
            this._adxRibbonContextMenuPellaLor.Controls.Add(this._adxRibbonContextMenuBtnAnalyze);
            this._adxRibbonContextMenuPellaLor.Id = "adxRibbonMenu_ff27ba6859fc4d5fbcb68e7a62926a02";
            this._adxRibbonContextMenuPellaLor.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonContextMenuPellaLor.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // _adxRibbonContextMenuBtnWhitelistEmailAddress
            // 
            this._adxRibbonContextMenuBtnWhitelistEmailAddress.Caption = "Whitelist e-mail address";
            this._adxRibbonContextMenuBtnWhitelistEmailAddress.Id = "adxRibbonButton_2659a5a7181a4cf5ab3a50e80b11f735";
            this._adxRibbonContextMenuBtnWhitelistEmailAddress.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonContextMenuBtnWhitelistEmailAddress.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this._adxRibbonContextMenuBtnWhitelistEmailAddress.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnWhitelistEmailAddress_OnClick);
            // 
            // _adxRibbonContextMenuBtnWhitelistDomain
            // 
            this._adxRibbonContextMenuBtnWhitelistDomain.Caption = "Whitelist domain";
            this._adxRibbonContextMenuBtnWhitelistDomain.Id = "adxRibbonButton_0dbf4a661229448e9942c6ff5891926e";
            this._adxRibbonContextMenuBtnWhitelistDomain.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonContextMenuBtnWhitelistDomain.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this._adxRibbonContextMenuBtnWhitelistDomain.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnWhitelistDomain_OnClick);
            // 
            // _adxRibbonContextMenuBtnBlacklistEmailAddress
            // 
            this._adxRibbonContextMenuBtnBlacklistEmailAddress.Caption = "Blacklist e-mail address";
            this._adxRibbonContextMenuBtnBlacklistEmailAddress.Id = "adxRibbonButton_a22f0bd02688442c93ab1a4fdc2ad78f";
            this._adxRibbonContextMenuBtnBlacklistEmailAddress.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonContextMenuBtnBlacklistEmailAddress.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this._adxRibbonContextMenuBtnBlacklistEmailAddress.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnBlacklistEmailAddress_OnClick);
            // 
            // _adxRibbonContextMenuBtnBlacklistDomain
            // 
            this._adxRibbonContextMenuBtnBlacklistDomain.Caption = "Blacklist domain";
            this._adxRibbonContextMenuBtnBlacklistDomain.Id = "adxRibbonButton_f145e4ae740f409b8dab08ac0261bc9d";
            this._adxRibbonContextMenuBtnBlacklistDomain.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonContextMenuBtnBlacklistDomain.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this._adxRibbonContextMenuBtnBlacklistDomain.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnBlacklistDomain_OnClick);
            // 
            // _adxRibbonContextMenuBtnDumpEML
            // 
            this._adxRibbonContextMenuBtnDumpEML.Caption = "Dump as EML";
            this._adxRibbonContextMenuBtnDumpEML.Id = "adxRibbonButton_a7687db56f884c68b0a2ac388d13d361";
            this._adxRibbonContextMenuBtnDumpEML.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonContextMenuBtnDumpEML.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this._adxRibbonContextMenuBtnDumpEML.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnDumpEML_OnClick);
            // 
            // _adxRibbonContextMenuBtnAnalyze
            // 
            this._adxRibbonContextMenuBtnAnalyze.Caption = "Analyze";
            this._adxRibbonContextMenuBtnAnalyze.Id = "adxRibbonButton_0813df54283e4f4b85e15b2448a87618";
            this._adxRibbonContextMenuBtnAnalyze.ImageTransparentColor = System.Drawing.Color.Transparent;
            this._adxRibbonContextMenuBtnAnalyze.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this._adxRibbonContextMenuBtnAnalyze.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.RibbonBtnAnalyze_OnClick);
            // 
            // _adxOutlookEvents
            // 
            this._adxOutlookEvents.ExplorerBeforeFolderSwitch += new AddinExpress.MSO.ADXOlExplorerBeforeFolderSwitch_EventHandler(this._adxOutlookEvents_ExplorerBeforeFolderSwitch);
            // 
            // AddinModule
            // 
            this.AddinName = "JD:This will be set == AddinConfiguration.ProductName in constructor";
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
            this.AddinFinalize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinFinalize);
            this.OnSendMessage += new AddinExpress.MSO.ADXSendMessage_EventHandler(this.AddinModule_OnSendMessage);
            this.OnRibbonBeforeCreate += new AddinExpress.MSO.ADXRibbonBeforeCreate_EventHandler(this.AddinModule_OnRibbonBeforeCreate);
            ((System.ComponentModel.ISupportInitialize)(this._picMainLogo)).EndInit();

        }
        #endregion
        
		#region GetContainer
		/// <summary>
		/// Required method. The method's body is automatically generated by Add-in Express.
		/// </summary>
		/// <returns>System.ComponentModel.IContainer</returns>
		/// <remarks>
		/// Do not modify the method's body with the code editor.
		/// Use the designer instead&lt;/p&gt;
		/// </remarks>
		public override IContainer GetContainer()
		{
			// Add-in Express asks for the container through this override; creating one when it is
			// null means callers never receive null.
			if (components == null)
				components = new Container();
			return components;
		}
		#endregion
		
		#region AddinRegister
		/// <summary>
		/// Required method. The method's body is automatically generated by Add-in Express.
		/// </summary>
		/// <param name="t">A type parameter for internal use</param>
		/// <remarks>
		/// Do not modify the method's body with the code editor.
		/// </remarks>
		[ComRegisterFunction]
		public static void AddinRegister(Type t) { ADXRegister(t); }
		#endregion
		
		#region AddinUnregister
		/// <summary>
		/// Required method. The method's body is automatically generated by Add-in Express.
		/// </summary>
		/// <param name="t">A type parameter for internal use</param>
		/// <remarks>
		/// Do not modify the method's body with the code editor.
		/// </remarks>
		[ComUnregisterFunction]
		public static void AddinUnregister(Type t) { ADXUnregister(t); }
		#endregion

		#region UninstallControls
		/// <summary>
		/// Required method. The method's body is automatically generated by Add-in Express.
		/// </summary>
		/// <remarks>
		/// Do not modify the method's body with the code editor.
		/// </remarks>
		public override void UninstallControls()
		{
			// Only defers to the base implementation; there is no add-in-specific cleanup of
			// controls.
			base.UninstallControls();
		}
		#endregion

        #region Debug
        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are removed from builds that do
        /// not define DEBUG; the body is empty in any case.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void DebugTrace(string message)
        {
        }
        #endregion

        /// <summary>
        /// Per-mailbox toolbar state as stored by AddinConfiguration; callers treat only
        /// TriState.True as enabled, so any other state disables the commands.
        /// </summary>
        internal TriState GetToolbarEnabledState(string smtpAddress)
        {
            return AddinConfiguration.GetToolbarEnabledState(smtpAddress);
        }

        /// <summary>
        /// Whether the empty-folder command is permitted for the given mailbox; callers AND it with
        /// the enabled state before applying it to the buttons.
        /// </summary>
        internal bool GetEmptySPAMFolderAllowed(string smtpAddress)
        {
            return AddinConfiguration.GetEmptySPAMFolderAllowed(smtpAddress);
        }

        /// <summary>
        /// Persists a new enabled state for one mailbox and refreshes the UI only when that mailbox
        /// is the one Outlook is showing. The return value reports only whether the stored
        /// configuration changed, not whether the UI changed.
        /// </summary>
        internal bool SetToolbarEnabledState(string smtpAddress, TriState newState, string currentSmtpAddress)
        {
            var changedState = false;

            // Reading the old state first skips the configuration write when nothing changes; for
            // example, setting True on a mailbox already True leaves changedState false.
            var old = GetToolbarEnabledState(smtpAddress);

            if(old != newState)
            {
                changedState = AddinConfiguration.SetToolbarEnabled(smtpAddress, newState);
            }
            
            // Plain string equality decides the match, so two spellings of the same address that
            // differ in case do not trigger a UI refresh.
            if(smtpAddress == currentSmtpAddress)
            {
                // Called even when the stored state did not change, so the UI can be brought back
                // in line with the configuration; the call itself does nothing if the environment
                // already holds newState.
                ToggleToolbarEnabledState(newState);
            }

            return changedState;
        }

        /// <summary>
        /// Updates the in-memory ToolbarEnvironment state and posts WM_ENABLE_DISABLE_TOOLBAR only
        /// when the state differs, returning true in that case only. A missing or non-Outlook
        /// environment is logged and the method returns false.
        /// </summary>
        internal bool ToggleToolbarEnabledState(TriState newState)
        {
	        var changedState = false;
	        // The "as" cast yields null when the registered ToolbarEnvironment is not the Outlook
	        // variant, which sends control to the error branch.
	        var toolbarEnvironment = ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true) as OutlookToolbarEnvironment;
            if (toolbarEnvironment != null)
            {
                if (toolbarEnvironment.ToolbarEnabled != newState)
                {
                    // The message handler works the states out again from SettingsManager and
                    // AddinConfiguration, not from newState, so the posted message is a refresh
                    // request rather than a carrier of the value.
                    SendMessage(WM_ENABLE_DISABLE_TOOLBAR, IntPtr.Zero, IntPtr.Zero);
	                toolbarEnvironment.ToolbarEnabled = newState;
					changedState = true;
                }
            }
            else
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "AddinModule.ToggleToolbarEnabledState() ; Failed to acquire OutlookToolbarEnvironment object");
            }
            return changedState;
        }

        /// <summary>
        /// Starts a send/receive by running Outlook's own command-bar control, with a different
        /// control id for the older and the newer host versions. For 2003 and later, if the control
        /// is missing, it starts each sync object and calls NameSpace.SendAndReceive instead. A
        /// successful start on first run also queues the one-time information box, and any
        /// exception is logged and swallowed.
        /// </summary>
        private void SimultateClickOnSendReceive()
        {
            var result = false;
            TraceManager.TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Simulating click on Send/Receive");
            try
            {
                // HostVersionType decides the path; Unknown and any other value fall to the
                // default case, where nothing runs and result stays false.
                switch (HostVersionType)
                {
                    case HostVersionEnum.Outlook2000:
                    case HostVersionEnum.Outlook2002:
                        {
                            using (var activeExplorer = new ComWrapper<Explorer>(OutlookApp.ActiveExplorer()))
                            {
                                if (activeExplorer.Ptr != null)
                                {
                                    // The explorer is brought to the front only on the 2000/2002
                                    // path, before its command bar control is executed.
                                    activeExplorer.Ptr.Activate();//bring on top!
                                    using (var commandbars = new ComWrapper<Office.CommandBars>(activeExplorer.Ptr.CommandBars))
                                    {
                                        if (commandbars.Ptr != null)
                                        {
                                            using (var cmdbtn = new ComWrapper<Office.CommandBarControl>(commandbars.Ptr.FindControl(1, 5488, Missing.Value, Missing.Value)))//Send + Recv all accounts
                                            {
                                                if (cmdbtn.Ptr != null)
                                                {
                                                    cmdbtn.Ptr.Execute();
                                                    result = true;
                                                }
                                                else
                                                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 4096, "AddinModule.SimulateClickOnSendReceive() ; Failed to acquire send/receive button");
                                            }
                                        }
                                        else
                                            TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 4097, "AddinModule.SimulateClickOnSendReceive() ; Failed to acquire commandbar");
                                    }
                                }
                                else
                                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 4098, "AddinModule.SimulateClickOnSendReceive() ; Failed to acquire active explorer");
                            }
                            break;
                        }
                    // Outlook 2003 through 2016 share one path: the command-bar control first,
                    // then the namespace-based fallback.
                    case HostVersionEnum.Outlook2003:
                    case HostVersionEnum.Outlook2007:
                    case HostVersionEnum.Outlook2010:
                    case HostVersionEnum.Outlook2013:
                    case HostVersionEnum.Outlook2016:
                        {
                            using (var activeExplorer = new ComWrapper<Explorer>(OutlookApp.ActiveExplorer()))
                            {
                                if (activeExplorer.Ptr != null)
                                {
                                    using (var commandbars = new ComWrapper<Office.CommandBars>(activeExplorer.Ptr.CommandBars))
                                    {
                                        if (commandbars.Ptr != null)
                                        {
                                            using (var cmdbtn = new ComWrapper<Office.CommandBarControl>(commandbars.Ptr.FindControl(1, 7095, Missing.Value, Missing.Value)))//Send + Recv folder
                                            {
                                                if (cmdbtn.Ptr != null)
                                                {
                                                    cmdbtn.Ptr.Execute();
                                                    result = true;
                                                }
                                                else
                                                {
                                                    // The missing button is logged as an error even
                                                    // though the fallback that follows may still
                                                    // succeed.
                                                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 4096, "AddinModule.SimulateClickOnSendReceive() ; Failed to acquire send/receive button");
                                                    using (var nameSpace = new ComWrapper<global::Outlook.NameSpace>(OutlookApp.GetNamespace("MAPI")))
                                                    {
                                                        if (nameSpace.Ptr != null)
                                                        {
                                                            using (var syncObjects = new ComWrapper<SyncObjects>(nameSpace.Ptr.SyncObjects))
                                                            {
                                                                if (syncObjects.Ptr != null)
                                                                {
                                                                    // Outlook collections are 1-based; with Count 3 the
                                                                    // loop bound is 4 and i takes 1, 2 and 3. Each
                                                                    // SyncObject is wrapped, so it is released after
                                                                    // Start.
                                                                    for (int i = 1, iTo = syncObjects.Ptr.Count + 1; i != iTo; i++)
                                                                    {
                                                                        using (var sync = new ComWrapper<SyncObject>(syncObjects.Ptr.Item(i)))
                                                                        {
                                                                            if (sync.Ptr != null)
                                                                            {
                                                                                sync.Ptr.Start();
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            // SendAndReceive is invoked through reflection, so
                                                            // the member is resolved on the COM object at run
                                                            // time and not bound at compile time; the false
                                                            // argument is passed as its single parameter.
                                                            nameSpace.Ptr.GetType().InvokeMember("SendAndReceive", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, nameSpace.Ptr, new object[] { false });
                                                            TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "AddinModule.SimulateClickOnSendReceive() ; Alternative send method succeeded");
                                                            result = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                            TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 4097, "AddinModule.SimulateClickOnSendReceive() ; Failed to acquire commandbar");
                                    }
                                }
                                else
                                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 4098, "AddinModule.SimulateClickOnSendReceive() ; Failed to acquire active explorer");
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                // The first-run information box is tied to a send/receive that actually started,
                // so a failed attempt leaves FirstTimeStartup set for a later try.
                if (result)
                {
                    if (AddinConfiguration.FirstTimeStartup)
                    {
                        ShowFirstTimeSendReceiveInformationMessageBox();
                    }
                }
            }
            catch(Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 1, "AddinModule.SimulateClickOnSendRecieve() ; An error occurred: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Returns null when the host application does not implement Outlook's _Application
        /// interface, because of the "as" cast; callers that use it directly will then fail on a
        /// null reference.
        /// </summary>
        public global::Outlook._Application OutlookApp
        {
			get
			{
	            return (HostApplication as global::Outlook._Application);
			}
        }

		/// <summary>
		/// Maps the host's version string to a HostVersionEnum value and caches it. It tries the
		/// Add-in Express HostVersion first, falls back to the CurVer default value of the
		/// Outlook.Application ProgId in HKCR, and matches either a leading "N." file version or
		/// the full "Outlook.Application.N" ProgId.
		/// </summary>
		public HostVersionEnum HostVersionType
        {
	        get
	        {
		        if (_hostVersion == HostVersionEnum.Unknown)
		        {
			        var fileVersion = string.Empty;

			        try
			        {
				        // A failure to read HostVersion is only logged; the empty string that
				        // remains sends the lookup to the registry.
				        fileVersion = HostVersion;
			        }
			        catch(Exception ex)
			        {
				        TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 1, "AddinModule.HostVersionType failed ; {0}", ex.Message);
			        }

			        if (string.IsNullOrEmpty(fileVersion))
			        {
				        // The CurVer default value holds a versioned ProgId, such as
				        // "Outlook.Application.14", which the checks below compare as a whole
				        // string.
				        var rk = Registry.ClassesRoot.OpenSubKey("Outlook.Application\\CurVer");
				        if (rk != null)
				        {
					        // A default value that is not a string, or no default value at all,
					        // leaves fileVersion null and leads to the "Unknown" branch.
					        fileVersion = rk.GetValue(null) as string;
					        rk.Close();
					        rk = null;
				        }
			        }

		        	if (!string.IsNullOrEmpty(fileVersion))
		        	{
						// This check stands alone, before the if/else chain: "16.0.1234" sets
						// Outlook2016, matches none of the chained prefixes, and so keeps that
						// value.
						if (fileVersion.StartsWith("16.", StringComparison.InvariantCulture) ||
							 Functions.StringCompareIgnoreCase(fileVersion, "Outlook.Application.16"))
						{
							_hostVersion = HostVersionEnum.Outlook2016;
						}

						// Each prefix includes the dot, so "15.0.4569" maps to Outlook2013 and
						// "Outlook.Application.15" does too; a string such as "8.5" matches
						// nothing and leaves the cache Unknown.
						if (fileVersion.StartsWith("15.", StringComparison.InvariantCulture) ||
							 Functions.StringCompareIgnoreCase(fileVersion, "Outlook.Application.15"))
						{
							_hostVersion = HostVersionEnum.Outlook2013;
						}
						else if (fileVersion.StartsWith("14.", StringComparison.InvariantCulture) ||
							 Functions.StringCompareIgnoreCase(fileVersion, "Outlook.Application.14"))
						{
							_hostVersion = HostVersionEnum.Outlook2010;
						}
						else if (fileVersion.StartsWith("12.", StringComparison.InvariantCulture) ||
							 Functions.StringCompareIgnoreCase(fileVersion, "Outlook.Application.12"))
						{
							_hostVersion = HostVersionEnum.Outlook2007;
						}
						else if (fileVersion.StartsWith("11.", StringComparison.InvariantCulture) ||
							 Functions.StringCompareIgnoreCase(fileVersion, "Outlook.Application.11"))
						{
							_hostVersion = HostVersionEnum.Outlook2003;
						}
						else if (fileVersion.StartsWith("10.", StringComparison.InvariantCulture) ||
							 Functions.StringCompareIgnoreCase(fileVersion, "Outlook.Application.10"))
						{
							_hostVersion = HostVersionEnum.Outlook2002;
						}
						else if (fileVersion.StartsWith("9.", StringComparison.InvariantCulture) ||
							 Functions.StringCompareIgnoreCase(fileVersion, "Outlook.Application.9"))
						{
							_hostVersion = HostVersionEnum.Outlook2000;
						}
		        	}
		        	else
		        	{
			        	// Only the logged text changes here; _hostVersion is left at Unknown.
			        	fileVersion = "Unknown";
		        	}

			        // The result is logged together with the raw string and the process bitness
			        // each time detection runs, that is once if a version is recognised and on
			        // every read if not.
			        TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Outlook is version {0} ({1}) {2}",
				        Enum.GetName(typeof (HostVersionEnum), _hostVersion),
				        fileVersion,
				        EnvironmentEx.Is64BitMode ? "x64" : "x86");
					TraceManager.TraceSource.Flush();
				}
		
		        return _hostVersion;
	        }
        }

        #region 16x16 images

        /// <summary>
        /// Loads the nine icons from resource files into _imgList16x16 once. On the list, which
        /// starts empty, the indices come out as block 0, unblock 1, configuration 2, empty folder
        /// 3, whitelist e-mail 4, whitelist domain 5, blacklist e-mail 6, blacklist domain 7 and
        /// administration 8. A file that fails to load throws before the flag is set, so the next
        /// call starts over and adds the images that had loaded again.
        /// </summary>
        private void AddinModule_InitializeImageLists()
        {
            if (_imageListInitialized == false)
            {
                // Block icon
                var img16x16SpamfProtect = new Bitmap(ResourcePathDefinitions.GetSolutionSpecificResource("Img\\Toolbar\\Outlook\\icoBlock16x16.jpg"));
                // Reading Count before Add stores the index that the new image will take.
                _blockIconIdx = _imgList16x16.Images.Count;
                _imgList16x16.Images.Add(img16x16SpamfProtect);

                // Unblock icon
                var img16x16SpamfGood = new Bitmap(ResourcePathDefinitions.GetSolutionSpecificResource("Img\\Toolbar\\Outlook\\icoUnblock16x16.jpg"));
                _unblockIconIdx = _imgList16x16.Images.Count;
                _imgList16x16.Images.Add(img16x16SpamfGood);

                // Configuration icon
                var img16x16Configuration =
                    new Bitmap(ResourcePathDefinitions.GetSolutionSpecificResource("Img\\Toolbar\\Outlook\\icoConfiguration.png"));
                _configurationIconIdx = _imgList16x16.Images.Count;
                _imgList16x16.Images.Add(img16x16Configuration);

                // Empty spam folder
                var img16x16EmptyPellaLorFolder =
                    new Bitmap(
                        ResourcePathDefinitions.GetSolutionSpecificResource("Img\\Toolbar\\Outlook\\icoEmptyPellaLorFolder.png"));
                _emptyPellaLorFolderIconIdx = _imgList16x16.Images.Count;
                _imgList16x16.Images.Add(img16x16EmptyPellaLorFolder);

                // Whitelist email address
                var img16x16WhitelistEmailAddress =
                    new Bitmap(ResourcePathDefinitions.GetSolutionSpecificResource("Img\\Toolbar\\Outlook\\icoWhitelistEmail16x16.dib"));
                _whitelistEmailAddressIconIdx = _imgList16x16.Images.Count;
                _imgList16x16.Images.Add(img16x16WhitelistEmailAddress);

                // Whitelist domain
                var img16x16WhitelistDomain = new Bitmap(ResourcePathDefinitions.GetSolutionSpecificResource("Img\\Toolbar\\Outlook\\icoWhitelistDomain16x16.dib"));
                _whitelistDomainIconIdx = _imgList16x16.Images.Count;
                _imgList16x16.Images.Add(img16x16WhitelistDomain);

                // Blacklist email address
                var img16x16BlacklistEmailAddress = new Bitmap(ResourcePathDefinitions.GetSolutionSpecificResource("Img\\Toolbar\\Outlook\\icoBlacklistEmail16x16.dib"));
                _blacklistEmailAddressIconIdx = _imgList16x16.Images.Count;
                _imgList16x16.Images.Add(img16x16BlacklistEmailAddress);

                // Blacklist domain
                var img16x16BlacklistDomain = new Bitmap(ResourcePathDefinitions.GetSolutionSpecificResource("Img\\Toolbar\\Outlook\\icoBlacklistDomain16x16.dib"));
                _blacklistDomainIconIdx = _imgList16x16.Images.Count;
                _imgList16x16.Images.Add(img16x16BlacklistDomain);

                // Open administration module
                var img16x16AdministrationModule =
                    new Bitmap(
                        ResourcePathDefinitions.GetSolutionSpecificResource("Img\\Toolbar\\Outlook\\icoAdministrationModule16x16.png"));
                _openAdministrationModuleIconIdx = _imgList16x16.Images.Count;
                _imgList16x16.Images.Add(img16x16AdministrationModule);

                // Done
                _imageListInitialized = true;
            }
        }
        #endregion

        /// <summary>
        /// Ribbon creation callback from Add-in Express. It makes sure initialization and the image
        /// list are done, because it can fire before AddinInitialize has finished, and then assigns
        /// ribbon images. Explorer ribbon images are set for Outlook 2010, 2013 and 2016, while
        /// read-window ribbon images are set for those and for 2007 as well.
        /// </summary>
        private void AddinModule_OnRibbonBeforeCreate(object sender, string ribbonId)
        {
            // Safe to call more than once: EnsureToolbarInitialization returns at once when
            // tracing is already set up.
            EnsureToolbarInitialization();
            AddinModule_InitializeImageLists();

            var hostVersion = HostVersionType;

            // SEM-3157: Improving Normal UI ribbon look and icons yet again
            if (hostVersion == HostVersionEnum.Outlook2010 || hostVersion == HostVersionEnum.Outlook2013 || hostVersion == HostVersionEnum.Outlook2016)
            {
                #region Normal UI - Main/Explorer ribbon

                // Block
                _adxRibbonBtnMainBlock.ImageList = _imgList16x16;
                // Each button takes both the list and an index; the index is valid only because
                // AddinModule_InitializeImageLists ran a few lines above.
                _adxRibbonBtnMainBlock.Image = _blockIconIdx;

                // Unblock
                _adxRibbonBtnMainUnblock.ImageList = _imgList16x16;
                _adxRibbonBtnMainUnblock.Image = _unblockIconIdx;

                // More
                _adxRibbonMenuMainMore.ImageList = _imgList16x16;
                _adxRibbonMenuMainMore.Image = _configurationIconIdx;

                // Context menu - whitelist domain
                _adxRibbonContextMenuBtnWhitelistDomain.ImageList = _imgList16x16;
                _adxRibbonContextMenuBtnWhitelistDomain.Image = _whitelistDomainIconIdx;

                // Context menu - whitelist email address
                _adxRibbonContextMenuBtnWhitelistEmailAddress.ImageList = _imgList16x16;
                _adxRibbonContextMenuBtnWhitelistEmailAddress.Image = _whitelistEmailAddressIconIdx;

                // Context menu - blacklist domain
                _adxRibbonContextMenuBtnBlacklistDomain.ImageList = _imgList16x16;
                _adxRibbonContextMenuBtnBlacklistDomain.Image = _blacklistDomainIconIdx;

                // Context menu - blacklist email address
                _adxRibbonContextMenuBtnBlacklistEmailAddress.ImageList = _imgList16x16;
                _adxRibbonContextMenuBtnBlacklistEmailAddress.Image = _blacklistEmailAddressIconIdx;


                // More - whitelist email address
                _adxRibbonBtnMainWhitelistEmailAddress.ImageList = _imgList16x16;
                _adxRibbonBtnMainWhitelistEmailAddress.Image = _whitelistEmailAddressIconIdx;

                // More - whitelist domain
                _adxRibbonBtnMainWhitelistDomain.ImageList = _imgList16x16;
                _adxRibbonBtnMainWhitelistDomain.Image = _whitelistDomainIconIdx;

                // More - blacklist email address
                _adxRibbonBtnMainBlacklistEmailAddress.ImageList = _imgList16x16;
                _adxRibbonBtnMainBlacklistEmailAddress.Image = _blacklistEmailAddressIconIdx;

                // More - blacklist domain
                _adxRibbonBtnMainBlacklistDomain.ImageList = _imgList16x16;
                _adxRibbonBtnMainBlacklistDomain.Image = _blacklistDomainIconIdx;

                // Context menu [Standalone]
                _adxRibbonContextMenuPellaLor.ImageList = _imgList16x16;
                _adxRibbonContextMenuPellaLor.Image = _configurationIconIdx;

                // Open Administration Module
                _adxRibbonBtnMainAdministrationModule.ImageList = _imgList16x16;
                _adxRibbonBtnMainAdministrationModule.Image = _openAdministrationModuleIconIdx;

                // Context menu - whitelist domain
                _adxContextMenuBtnWhitelistDomain.ImageList = _imgList16x16;
                _adxContextMenuBtnWhitelistDomain.Image = _whitelistDomainIconIdx;

                // Context menu - whitelist email address
                _adxContextMenuBtnWhitelistEmailAddress.ImageList = _imgList16x16;
                _adxContextMenuBtnWhitelistEmailAddress.Image = _whitelistEmailAddressIconIdx;

                // Context menu - blacklist domain
                _adxContextMenuBtnBlacklistDomain.ImageList = _imgList16x16;
                _adxContextMenuBtnBlacklistDomain.Image = _blacklistDomainIconIdx;

                // Context menu - blacklist email address
                _adxContextMenuBtnBlacklistEmailAddress.ImageList = _imgList16x16;
                _adxContextMenuBtnBlacklistEmailAddress.Image = _blacklistEmailAddressIconIdx;

                #endregion
            }

            // Outlook 2007 is included here and not in the block above, so on 2007 only the
            // read-window ribbon and the main Configuration and Empty buttons receive images.
            if (hostVersion == HostVersionEnum.Outlook2007 || hostVersion == HostVersionEnum.Outlook2010 || hostVersion == HostVersionEnum.Outlook2013 || hostVersion == HostVersionEnum.Outlook2016)
            {
                #region Normal UI - Read ribbon

                // Block
                _adxRibbonBtnMailReadBlock.ImageList = _imgList16x16;
                _adxRibbonBtnMailReadBlock.Image = _blockIconIdx;

                // Unblock
                _adxRibbonBtnMailReadUnblock.ImageList = _imgList16x16;
                _adxRibbonBtnMailReadUnblock.Image = _unblockIconIdx;

                // More
                _adxRibbonMenuMailReadMore.ImageList = _imgList16x16;
                _adxRibbonMenuMailReadMore.Image = _configurationIconIdx;

                // Configuration
                _adxRibbonBtnMainConfiguration.ImageList = _imgList16x16;
                _adxRibbonBtnMainConfiguration.Image = _configurationIconIdx;

                // Empty spam folder
                _adxRibbonBtnMainEmptyPellaLor.ImageList = _imgList16x16;
                _adxRibbonBtnMainEmptyPellaLor.Image = _emptyPellaLorFolderIconIdx;

                // Configuration
                _adxRibbonBtnMailReadConfiguration.ImageList = _imgList16x16;
                _adxRibbonBtnMailReadConfiguration.Image = _configurationIconIdx;

                // Empty spam folder
                _adxRibbonBtnMailReadEmptyPellaLor.ImageList = _imgList16x16;
                _adxRibbonBtnMailReadEmptyPellaLor.Image = _emptyPellaLorFolderIconIdx;

                // More - whitelist email address
                _adxRibbonBtnMailReadWhitelistEmailAddress.ImageList = _imgList16x16;
                _adxRibbonBtnMailReadWhitelistEmailAddress.Image = _whitelistEmailAddressIconIdx;

                // More - whitelist domain
                _adxRibbonBtnMailReadWhitelistDomain.ImageList = _imgList16x16;
                _adxRibbonBtnMailReadWhitelistDomain.Image = _whitelistDomainIconIdx;

                // More - blacklist email address
                _adxRibbonBtnMailReadBlacklistEmailAddress.ImageList = _imgList16x16;
                _adxRibbonBtnMailReadBlacklistEmailAddress.Image = _blacklistEmailAddressIconIdx;

                // More - blacklist domain
                _adxRibbonBtnMailReadBlacklistDomain.ImageList = _imgList16x16;
                _adxRibbonBtnMailReadBlacklistDomain.Image = _blacklistDomainIconIdx;

                // Open Administration Module (Read emails)
                _adxRibbonBtnMailReadAdministrationModule.ImageList = _imgList16x16;
                _adxRibbonBtnMailReadAdministrationModule.Image = _openAdministrationModuleIconIdx;

                #endregion
            }
        }

        #region Finalize/Startup/Exit
        /// <summary>
        /// Raises the shared shutdown flag before disposing the registered singletons, so that code
        /// checking Configuration.ShutdownFlag can stop before the objects it uses are torn down.
        /// </summary>
        private void AddinModule_AddinFinalize(object sender, EventArgs e)
        {
            Configuration.ShutdownFlag = true;
            SingletonDisposer.Current.Dispose();
        }

        /// <summary>
        /// One of three entry points into the one-time setup; whichever host event arrives first
        /// does the work.
        /// </summary>
        private void AddinModule_AddinInitialize(object sender, System.EventArgs e)
        {
            EnsureToolbarInitialization();
        }

        /// <summary>
        /// One-time setup, guarded by SyncObject and by TraceManager.TraceSource being non-null.
        /// Tracing comes first because everything after it logs. Then comes the MAPIUtils object,
        /// and, when inside Outlook, the bootstrappers, the three singletons, text resources,
        /// images, control visibility for ribbon or classic UI, and the initial enabled state from
        /// the current mailbox. Because the trace source is set first, an exception later in this
        /// method still marks setup as done, and later calls skip it.
        /// </summary>
        private void EnsureToolbarInitialization()
        {
            lock (SyncObject)
            {
                // The trace source doubles as the "initialized" flag; nothing else records that
                // the setup already ran.
                if (TraceManager.TraceSource != null)
                {
                    // Already initialized toolbar
                    return;
                }

                #region Tracing

                Trace.AutoFlush = true;
                TraceManager.TraceSource = new TraceSource("PellaLor.Exchange.Toolbar.Outlook");
                // The log file is semoutlook.log under AddinConfiguration.LogPath, written by the
                // product's own text listener.
                TraceManager.TraceSource.Listeners.Add(new PellaLorTextWriterTraceListener(System.IO.Path.Combine(AddinConfiguration.LogPath, "semoutlook.log"), 2));
                TraceManager.TraceSource.Switch.Level = SourceLevels.All;

                // Gives TraceManager delegates that write to this trace source for messages with
                // zero to three format arguments, so shared library code can log here.
                TraceManager.InitializeForceEventTrace(
                    (eventType, id, message) => TraceManager.TraceSource.TraceEvent(eventType, id, message),
                    (eventType, id, message, arg1) => TraceManager.TraceSource.TraceEvent(eventType, id, message, arg1),
                    (eventType, id, message, arg1, arg2) => TraceManager.TraceSource.TraceEvent(eventType, id, message, arg1, arg2),
                    (eventType, id, message, arg1, arg2, arg3) => TraceManager.TraceSource.TraceEvent(eventType, id, message, arg1, arg2, arg3)
                    );

                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "--------------------------------- Startup ---------------------------------");
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "SEM Toolbar version {0}", "5.2.0.6");
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "ProcessID {0}", EnvironmentEx.ProcessID);
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Toolbar languageID {0}", AddinConfiguration.LanguageID);

                // The mailbox provider is created only to log its version details and is disposed
                // at once.
                using (var mailboxProvider = MailboxProviderFactory.GetProvider(this))
                {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "{0}", mailboxProvider.ProviderVersionDetails);
                }

                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "NET 4.0");
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "OS :: " + EnvironmentEx.PlatformName + ", " + (EnvironmentEx.Is64BitMode ? "64bit, " : "32bit, ") + EnvironmentEx.ProductFrameworkVersion);
                TraceManager.TraceSource.Flush();

                #endregion

                // Created through the Redemption loader, which is why the constructor must set the
                // DLL path first; the object is kept in the static field until Dispose.
                _fixForIssueInOutlook = RedemptionLoader.new_MAPIUtils();

                var hostVersion = HostVersionType;

                // Both UI branches below depend on running inside Outlook; the else branch
                // disables and hides every command.
                if (hostVersion != HostVersionEnum.NotRunningInsideOutlook)
                {
                    // The bootstrappers are added inside a using block, so the Bootstrapper is
                    // disposed as soon as they are added.
                    using (var bootstrap = new Bootstrapper())
                    {
                        bootstrap.AddBoostrapper(new SerializationBoostrapper(AddinConfiguration.InstallationPath));
                        bootstrap.AddBoostrapper(new OutlookTextResourceBootstrapper());
                        bootstrap.AddBoostrapper(new OutlookToolbarBootstrapper());
                    }

                    // Fix for issue SEM-3981
                    MonoLinker_EnsureIncludeManager.EnsureClassInclusion();

                    // Registration order matters: the event binding, the settings lookup and the
                    // other handlers resolve these singletons with ResolveSingleton(..., true) and
                    // depend on them being present.
                    ObjectContainer.RegisterSingleton<ToolbarEnvironment>(new OutlookToolbarEnvironment(this));
                    ObjectContainer.RegisterSingleton<SettingsManager>(new SettingsManager(this));
                    ObjectContainer.RegisterSingleton<AddinBackgroundWorker>(new AddinBackgroundWorker(this));

                    // Bind events
                    ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true).OnLanguageIDChanged += AddinModule_OnLanguageIDChanged;

                    // Replaces the designer captions with text in the configured language; later
                    // language changes come through AddinModule_OnLanguageIDChanged.
                    SetTextResources();

                    AddinModule_InitializeImageLists();

                    // Show the items
                    _adxCmdBarBtnMainEmptyPellaLor.Visible = true;
                    _adxRibbonBtnMailReadEmptyPellaLor.Visible = true;
                    _adxRibbonBtnMainEmptyPellaLor.Visible = true;

                    _adxRibbonBtnMainWhitelistEmailAddress.Visible = true;
                    _adxRibbonBtnMainWhitelistDomain.Visible = true;
                    _adxRibbonBtnMainBlacklistEmailAddress.Visible = true;
                    _adxRibbonBtnMainBlacklistDomain.Visible = true;

                    _adxRibbonBtnMailReadWhitelistEmailAddress.Visible = true;
                    _adxRibbonBtnMailReadWhitelistDomain.Visible = true;
                    _adxRibbonBtnMailReadBlacklistEmailAddress.Visible = true;
                    _adxRibbonBtnMailReadBlacklistDomain.Visible = true;

                    _adxCmdBarBtnMainWhitelistEmailAddress.Visible = true;
                    _adxCmdBarBtnMainWhitelistDomain.Visible = true;
                    _adxCmdBarBtnMainBlacklistEmailAddress.Visible = true;
                    _adxCmdBarBtnMainBlacklistDomain.Visible = true;

                    _adxContextMenuPellaLor.Visible = true;
                    _adxRibbonContextMenu.Enabled = true;

                    // The two diagnostic commands, Dump as EML and Analyze, appear only when
                    // configuration enables them; the surrounding whitelist and blacklist items
                    // are always made visible here.
                    _adxRibbonContextMenuBtnDumpEML.Visible = AddinConfiguration.DumpEMLEnabled;
                    _adxContextMenuBtnDumpEML.Visible = AddinConfiguration.DumpEMLEnabled;
                    _adxRibbonContextMenuBtnAnalyze.Visible = AddinConfiguration.AnalyzeEmailEnabled;
                    _adxContextMenuBtnAnalyze.Visible = AddinConfiguration.AnalyzeEmailEnabled;

                    // The classic bar name, the read ribbon group caption and the ribbon context
                    // menu caption take the configured publisher name here, although
                    // SetTextResources has already set some of them.
                    _adxCmdBarMain.CommandBarName = AddinConfiguration.PublisherName;
                    _adxMailReadRibbonGroup.Caption = AddinConfiguration.PublisherName;
                    _adxRibbonContextMenuPellaLor.Caption = AddinConfiguration.PublisherName;

                    // On Outlook 2010 and later the ribbon carries the commands, so the classic
                    // bar buttons, the logo and the classic context menu are hidden.
                    if (hostVersion == HostVersionEnum.Outlook2010 || hostVersion == HostVersionEnum.Outlook2013 || hostVersion == HostVersionEnum.Outlook2016)
                    {
                        #region Normal UI - Explorer

                        // Control visibility
                        _adxCmdBarBtnMainBlock.Visible = false;
                        _adxCmdBarBtnMainUnblock.Visible = false;
                        _adxCmdBarMainMore.Visible = false;
                        _adxCmdBarMainLogoWrapper.Visible = false;
                        _adxContextMenu.Visible = false;
                        _picMainLogo.Visible = false;
                        #endregion
                    }
                    else if (hostVersion == HostVersionEnum.Outlook2007 || hostVersion == HostVersionEnum.Outlook2003 || hostVersion == HostVersionEnum.Outlook2002 || hostVersion == HostVersionEnum.Outlook2000)
                    {
                        #region Classic (for Outlook 2002, 2003 and 2007)

                        // Control logo
                        _picMainLogo.ImageLocation = AddinConfiguration.MainLogoPath;

                        // Control visibility
                        _adxCmdBarBtnMainBlock.Visible = true;
                        // On Outlook 2000 to 2007 the classic command bar and logo are shown, and
                        // their images come from the shared list, whose indices were filled by the
                        // call above.
                        _adxCmdBarBtnMainUnblock.Visible = true;
                        _adxCmdBarMainMore.Visible = true;
                        _adxCmdBarMainLogoWrapper.Visible = true;
                        _picMainLogo.Visible = true;

                        // Images
                        _adxCmdBarBtnMainBlock.ImageList = _imgList16x16;
                        _adxCmdBarBtnMainBlock.Image = _blockIconIdx;

                        _adxCmdBarBtnMainUnblock.ImageList = _imgList16x16;
                        _adxCmdBarBtnMainUnblock.Image = _unblockIconIdx;

                        _adxCmdBarBtnMainConfiguration.ImageList = _imgList16x16;
                        _adxCmdBarBtnMainConfiguration.Image = _configurationIconIdx;

                        _adxCmdBarBtnMainEmptyPellaLor.ImageList = _imgList16x16;
                        _adxCmdBarBtnMainEmptyPellaLor.Image = _emptyPellaLorFolderIconIdx;

                        // The classic More popup gets a leading space and a trailing ellipsis, for
                        // example " More...", the same format SetTextResources uses.
                        _adxCmdBarMainMore.Caption = " " + AddinModuleTextResources.GetText(AddinConfiguration.LanguageID, AddinModuleTextResources.SID.More) + "...";

                        // Context menu
                        _adxContextMenuBtnWhitelistDomain.ImageList = _imgList16x16;
                        _adxContextMenuBtnWhitelistDomain.Image = _whitelistDomainIconIdx;

                        _adxContextMenuBtnWhitelistEmailAddress.ImageList = _imgList16x16;
                        _adxContextMenuBtnWhitelistEmailAddress.Image = _whitelistEmailAddressIconIdx;

                        _adxContextMenuBtnBlacklistDomain.ImageList = _imgList16x16;
                        _adxContextMenuBtnBlacklistDomain.Image = _blacklistDomainIconIdx;

                        _adxContextMenuBtnBlacklistEmailAddress.ImageList = _imgList16x16;
                        _adxContextMenuBtnBlacklistEmailAddress.Image = _blacklistEmailAddressIconIdx;

                        // Images - More
                        _adxCmdBarBtnMainWhitelistEmailAddress.ImageList = _imgList16x16;
                        _adxCmdBarBtnMainWhitelistEmailAddress.Image = _whitelistEmailAddressIconIdx;

                        _adxCmdBarBtnMainWhitelistDomain.ImageList = _imgList16x16;
                        _adxCmdBarBtnMainWhitelistDomain.Image = _whitelistDomainIconIdx;

                        _adxCmdBarBtnMainBlacklistEmailAddress.ImageList = _imgList16x16;
                        _adxCmdBarBtnMainBlacklistEmailAddress.Image = _blacklistEmailAddressIconIdx;

                        _adxCmdBarBtnMainBlacklistDomain.ImageList = _imgList16x16;
                        _adxCmdBarBtnMainBlacklistDomain.Image = _blacklistDomainIconIdx;

                        _adxCmdBarBtnMainAdministrationModule.ImageList = _imgList16x16;
                        _adxCmdBarBtnMainAdministrationModule.Image = _openAdministrationModuleIconIdx;

                        #endregion Classic
                    }

                    // Enable/disable the items
                    var settings = ObjectContainer.ResolveSingleton<SettingsManager>(true);
                    // The initial enabled state comes from the mailbox Outlook is currently
                    // showing; later changes arrive through WM_ENABLE_DISABLE_TOOLBAR.
                    var smtpAddress = settings.CurrentSmtpAddress;
                    // Only TriState.True enables; any other state disables the commands.
                    var state = GetToolbarEnabledState(smtpAddress);
                    var enabled = state == TriState.True;
                    var emptySPAMFolderAllowed = AddinConfiguration.GetEmptySPAMFolderAllowed(smtpAddress);

                    _adxRibbonBtnMainBlock.Enabled = enabled;
                    _adxRibbonBtnMainUnblock.Enabled = enabled;
                    // The empty-folder buttons need both the enabled state and the per-mailbox
                    // permission; with enabled false they are disabled whatever the permission
                    // says.
                    _adxRibbonBtnMainEmptyPellaLor.Enabled = (enabled) ? emptySPAMFolderAllowed : false;

                    _adxCmdBarBtnMainBlock.Enabled = enabled;
                    _adxCmdBarBtnMainUnblock.Enabled = enabled;
                    _adxCmdBarBtnMainEmptyPellaLor.Enabled = (enabled) ? emptySPAMFolderAllowed : false;

                    _adxRibbonBtnMailReadBlock.Enabled = enabled;
                    _adxRibbonBtnMailReadUnblock.Enabled = enabled;
                    _adxRibbonBtnMailReadEmptyPellaLor.Enabled = (enabled) ? emptySPAMFolderAllowed : false;

                    // Both context menus follow the same flag as the toolbar buttons.
                    _adxContextMenu.Enabled = enabled;
                    _adxRibbonContextMenu.Enabled = enabled;

                    // Add-in update
                    CheckWebProxyUrlValue();
                    // The administration-module buttons are hidden and disabled by
                    // CheckWebProxyUrlValue and hidden again here, so they never appear after
                    // startup.
                    _adxRibbonBtnMainAdministrationModule.Visible = false;
                    _adxCmdBarBtnMainAdministrationModule.Visible = false;
                    _adxRibbonBtnMailReadAdministrationModule.Visible = false;
                }
                else
                {
                    // Add-in not running inside Outlook
                    _adxRibbonBtnMainBlock.Enabled = false;
                    // Outside Outlook every command is disabled, and both context-menu popups are
                    // also hidden.
                    _adxRibbonBtnMainUnblock.Enabled = false;
                    _adxRibbonBtnMainEmptyPellaLor.Enabled = false;

                    _adxCmdBarBtnMainBlock.Enabled = false;
                    _adxCmdBarBtnMainUnblock.Enabled = false;
                    _adxCmdBarMainMore.Enabled = false;
                    _adxCmdBarBtnMainEmptyPellaLor.Enabled = false;

                    _adxRibbonBtnMailReadUnblock.Enabled = false;
                    _adxRibbonBtnMailReadBlock.Enabled = false;
                    _adxRibbonBtnMailReadEmptyPellaLor.Enabled = false;

                    _adxContextMenu.Enabled = false;
                    _adxRibbonContextMenu.Enabled = false;
                    _adxContextMenuBtnWhitelistEmailAddress.Enabled = false;
                    _adxContextMenuBtnWhitelistDomain.Enabled = false;
                    _adxContextMenuBtnBlacklistEmailAddress.Enabled = false;
                    _adxContextMenuBtnBlacklistDomain.Enabled = false;

                    _adxRibbonContextMenuBtnWhitelistEmailAddress.Enabled = false;
                    _adxRibbonContextMenuBtnWhitelistDomain.Enabled = false;
                    _adxRibbonContextMenuBtnBlacklistEmailAddress.Enabled = false;
                    _adxRibbonContextMenuBtnBlacklistDomain.Enabled = false;

                    _adxCmdBarBtnMainWhitelistEmailAddress.Enabled = false;
                    _adxCmdBarBtnMainWhitelistDomain.Enabled = false;
                    _adxCmdBarBtnMainBlacklistEmailAddress.Enabled = false;
                    _adxCmdBarBtnMainBlacklistDomain.Enabled = false;

                    _adxContextMenuPellaLor.Enabled = false;
                    _adxContextMenuPellaLor.Visible = false;
                    _adxRibbonContextMenuPellaLor.Enabled = false;
                    _adxRibbonContextMenuPellaLor.Visible = false;

                    // Add-in update
                    _adxRibbonBtnMainAdministrationModule.Visible = false;
                    _adxCmdBarBtnMainAdministrationModule.Visible = false;
                    _adxRibbonBtnMailReadAdministrationModule.Visible = false;

                    _adxRibbonBtnMainAdministrationModule.Enabled = false;
                    _adxCmdBarBtnMainAdministrationModule.Enabled = false;
                    _adxRibbonBtnMailReadAdministrationModule.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Runs once Outlook has finished starting. It makes sure setup ran, posts the cache-mode
        /// warning when the current Exchange store uses cached mode and the user has not turned the
        /// warning off, and starts event handling in the background when SettingsManager reports a
        /// fast startup.
        /// </summary>
        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            EnsureToolbarInitialization();

            var hostVersion = HostVersionType;

            if (hostVersion != HostVersionEnum.NotRunningInsideOutlook)
            {
                var settings = ObjectContainer.ResolveSingleton<SettingsManager>(true);
                // CurrentMailboxStoreIdAndType.First is passed as the store to test; the
                // DoNotShowCacheModeWarning setting short-circuits the check before any store is
                // inspected.
                if (!AddinConfiguration.DoNotShowCacheModeWarning && settings.IsExchangeStoreWithCacheMode(settings.CurrentMailboxStoreIdAndType.First))
                {
                    SendMessage(WM_SHOW_CACHE_MODE_WARNING, IntPtr.Zero, IntPtr.Zero);
                }
                // EnableEventHandling is handed to AsynchroniousInvoke.FireAndForget, so this
                // event returns without waiting for it.
                if(settings.FastStartup())
                {
                    AsynchroniousInvoke.FireAndForget(EnableEventHandling);
                }
            }
        }
        #endregion

        /// <summary>
        /// Subscribed to ToolbarEnvironment.OnLanguageIDChanged during setup; it re-applies every
        /// caption in the new language.
        /// </summary>
        private void AddinModule_OnLanguageIDChanged(int newLanguageID)
        {
            SetTextResources(newLanguageID);
        }

        private void SetTextResources()
        {
            SetTextResources(AddinConfiguration.LanguageID);
        }

        /// <summary>
        /// Sets every caption on all four surfaces from the text resource tables for the given
        /// language id; the Configuration captions come from the shared CommonPhrases table.
        /// </summary>
        private void SetTextResources(int languageID)
        {
            // Main ribbon toolbar
            _adxMainRibbonGroup.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.PellaLor);
            _adxRibbonBtnMainBlock.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.Block);
            _adxRibbonBtnMainUnblock.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.Unblock);
            _adxRibbonMenuMainMore.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.More);
            _adxRibbonBtnMainWhitelistEmailAddress.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.WhitelistEmailAddress);
            _adxRibbonBtnMainWhitelistDomain.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.WhitelistDomain);
            _adxRibbonBtnMainBlacklistEmailAddress.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.BlacklistEmailAddress);
            _adxRibbonBtnMainBlacklistDomain.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.BlacklistDomain);
            _adxRibbonBtnMainEmptyPellaLor.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.EmptyPellaLor);
            _adxRibbonBtnMainAdministrationModule.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.OpenAdministrationModule);
            _adxRibbonBtnMainConfiguration.Caption = CommonPhrases.GetText(languageID, CommonPhrases.SID.Configuration);

            // Explorer menu
            _adxCmdBarBtnMainBlock.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.Block);
            _adxCmdBarBtnMainUnblock.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.Unblock);
            // The classic More caption is padded the same way as during setup, so both paths
            // produce the same text.
            _adxCmdBarMainMore.Caption = " " + AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.More) + "...";
            _adxCmdBarBtnMainWhitelistEmailAddress.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.WhitelistEmailAddress);
            _adxCmdBarBtnMainWhitelistDomain.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.WhitelistDomain);
            _adxCmdBarBtnMainBlacklistEmailAddress.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.BlacklistEmailAddress);
            _adxCmdBarBtnMainBlacklistDomain.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.BlacklistDomain);
            _adxCmdBarBtnMainEmptyPellaLor.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.EmptyPellaLor);
            _adxCmdBarBtnMainAdministrationModule.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.OpenAdministrationModule);
            _adxCmdBarBtnMainConfiguration.Caption = CommonPhrases.GetText(languageID, CommonPhrases.SID.Configuration);

            // Read ribbon toolbar
            _adxMailReadRibbonGroup.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.PellaLor);
            _adxRibbonBtnMailReadBlock.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.Block);
            _adxRibbonBtnMailReadUnblock.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.Unblock);
            _adxRibbonMenuMailReadMore.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.More);
            _adxRibbonBtnMailReadWhitelistEmailAddress.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.WhitelistEmailAddress);
            _adxRibbonBtnMailReadWhitelistDomain.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.WhitelistDomain);
            _adxRibbonBtnMailReadBlacklistEmailAddress.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.BlacklistEmailAddress);
            _adxRibbonBtnMailReadBlacklistDomain.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.BlacklistDomain);
            _adxRibbonBtnMailReadEmptyPellaLor.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.EmptyPellaLor);
            _adxRibbonBtnMailReadAdministrationModule.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.OpenAdministrationModule);
            _adxRibbonBtnMailReadConfiguration.Caption = CommonPhrases.GetText(languageID, CommonPhrases.SID.Configuration);

            // Context menu
            _adxContextMenuPellaLor.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.PellaLor);
            _adxContextMenuBtnWhitelistEmailAddress.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.WhitelistEmailAddress);
            _adxContextMenuBtnWhitelistDomain.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.WhitelistDomain);
            _adxContextMenuBtnBlacklistEmailAddress.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.BlacklistEmailAddress);
            _adxContextMenuBtnBlacklistDomain.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.BlacklistDomain);

            // Context menu
            _adxRibbonContextMenuPellaLor.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.PellaLor);
            _adxRibbonContextMenuBtnWhitelistEmailAddress.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.WhitelistEmailAddress);
            _adxRibbonContextMenuBtnWhitelistDomain.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.WhitelistDomain);
            _adxRibbonContextMenuBtnBlacklistEmailAddress.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.BlacklistEmailAddress);
            _adxRibbonContextMenuBtnBlacklistDomain.Caption = AddinModuleTextResources.GetText(languageID, AddinModuleTextResources.SID.BlacklistDomain);
        }

        /// <summary>
        /// Starts event handling in SettingsManager and, only when that reports success, begins the
        /// background worker's settings-synchronization and update-check handling; the sendExported
        /// out value is read but not used.
        /// </summary>
        private static void EnableEventHandling()
        {
            var settings = ObjectContainer.ResolveSingleton<SettingsManager>(true);
            bool sendExported;
            // A false return leaves both background handlers unstarted.
            if(settings.BeginEventHandling(out sendExported))
            {
                ObjectContainer.ResolveSingleton<AddinBackgroundWorker>(true).BeginSettingsSynchronizationHandling();

                ObjectContainer.ResolveSingleton<AddinBackgroundWorker>(true).BeginUpdateCheckHandling();
            }
        }

        /// <summary>
        /// Static helper for the WM_CHECK_WITH_SERVER_IF_ENABLED branch; it delegates entirely to
        /// SettingsManager.
        /// </summary>
        private static void CheckWithServerIfEnabled()
        {
            ObjectContainer.ResolveSingleton<SettingsManager>(true).CheckWithServerIfEnabled();
        }

        /// <summary>
        /// Callers request a server check by posting a message, so the check runs in
        /// AddinModule_OnSendMessage rather than on the caller's stack.
        /// </summary>
        internal void PerformSettingsSynchronization()
        {
            SendMessage(WM_CHECK_WITH_SERVER_IF_ENABLED, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Posts WM_WEB_PROXY_URL_CHANGED; the handler re-runs CheckWebProxyUrlValue.
        /// </summary>
        internal void OnWebProxyUrlChanged()
        {
            SendMessage(WM_WEB_PROXY_URL_CHANGED, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Posts WM_MAIN_LOGO_CHANGED; the handler reloads the logo from the configured path.
        /// </summary>
        internal void OnMainLogoChanged()
        {
            SendMessage(WM_MAIN_LOGO_CHANGED, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Posts WM_UPDATE_AVAILABLE; the handler shows the update dialog over the explorer.
        /// </summary>
        internal void OnUpdateAvailable()
        {
            SendMessage(WM_UPDATE_AVAILABLE, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Public entry point that defers the send/receive simulation to the message handler.
        /// </summary>
        public void OnSimultateClickOnSendReceive()
        {
            SendMessage(WM_SIMULATE_CLICK_ON_SENDRECEIVE, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Shows the update form modally over the active explorer, or with no owner if that window
        /// is not available, and disposes it afterwards.
        /// </summary>
        private void DisplayUpdateAvailableInformation()
        {
            using (var frm = new UpdateForm())
            {
                ShowDialog(frm, ButtonClickViewOriginatorEnum.Explorer);
            }
        }

        /// <summary>
        /// Dispatches the private message ids posted through SendMessage; unknown ids and null
        /// arguments are ignored. The three apply-loop branches act only while
        /// _applyMailActionManager exists, so messages that arrive after the loop ends do nothing.
        /// </summary>
        private void AddinModule_OnSendMessage(object sender, ADXSendMessageEventArgs e)
        {
            // Recomputes the enabled state from the current store: public folders follow the
            // mail-enabled flag of the folder or an ancestor, PST stores are always disabled, and
            // other stores use the per-mailbox TriState and empty-folder permission.
            if (e != null && e.Message == WM_ENABLE_DISABLE_TOOLBAR)
            {
                var settings = ObjectContainer.ResolveSingleton<SettingsManager>(true);
                bool enableToolbar;
                bool emptySPAMFolderAllowed;
                try
                {
                    var currentStoreTypeAndId = settings.CurrentMailboxStoreIdAndType;
                    switch (currentStoreTypeAndId.Second)
                    {
                        case StoreTypeEnum.PublicFolders:
                            {
                                // For public folders the empty-folder permission is set true, but
                                // the assignments below still AND it with enableToolbar, so a
                                // folder that is not mail-enabled leaves it disabled.
                                var publicFolder = settings.CurrentSelfOrAncestorPublicFolderIsMailEnabled;
                                enableToolbar = publicFolder;
                                emptySPAMFolderAllowed = true;
                                break;
                            }
                        // Both PST formats disable everything, including the empty-folder command.
                        case StoreTypeEnum.PstAnsi:
                        case StoreTypeEnum.PstUnicode:
                            {
                                enableToolbar = false;
                                emptySPAMFolderAllowed = false;
                                break;
                            }
                        default:
                            {
                                var smtpAddress = settings.CurrentSmtpAddress;
                                enableToolbar = GetToolbarEnabledState(smtpAddress) == TriState.True;
                                // The && means the configuration is not read for the empty-folder
                                // permission when the toolbar is disabled.
                                emptySPAMFolderAllowed = enableToolbar && AddinConfiguration.GetEmptySPAMFolderAllowed(smtpAddress);
                                break;
                            }
                    }
                }
                catch(Exception ex)
                {
                    // Any failure while reading the store falls back to disabling all commands.
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 1, "AddinModule.AddinModule_OnSendMessage ; An error occurred {0}", ex.Message);
                    enableToolbar = false;
                    emptySPAMFolderAllowed = false;
                }

                _adxRibbonBtnMainBlock.Enabled = enableToolbar;
                _adxRibbonBtnMainUnblock.Enabled = enableToolbar;
                // The ternary repeats the enabled test, so for example enableToolbar false with
                // emptySPAMFolderAllowed true still disables the button.
                _adxRibbonBtnMainEmptyPellaLor.Enabled = (enableToolbar) ? emptySPAMFolderAllowed : false;

                _adxCmdBarBtnMainBlock.Enabled = enableToolbar;
                _adxCmdBarBtnMainUnblock.Enabled = enableToolbar;
                _adxCmdBarBtnMainEmptyPellaLor.Enabled = (enableToolbar) ? emptySPAMFolderAllowed : false;

                _adxRibbonBtnMailReadBlock.Enabled = enableToolbar;
                _adxRibbonBtnMailReadUnblock.Enabled = enableToolbar;
                _adxRibbonBtnMailReadEmptyPellaLor.Enabled = (enableToolbar) ? emptySPAMFolderAllowed : false;

                _adxContextMenu.Enabled = enableToolbar;
                _adxRibbonContextMenu.Enabled = enableToolbar;
                _adxContextMenuBtnWhitelistEmailAddress.Enabled = enableToolbar;
                _adxContextMenuBtnWhitelistDomain.Enabled = enableToolbar;
                _adxContextMenuBtnBlacklistEmailAddress.Enabled = enableToolbar;
                _adxContextMenuBtnBlacklistDomain.Enabled = enableToolbar;

                _adxRibbonContextMenuBtnWhitelistEmailAddress.Enabled = enableToolbar;
                _adxRibbonContextMenuBtnWhitelistDomain.Enabled = enableToolbar;
                _adxRibbonContextMenuBtnBlacklistEmailAddress.Enabled = enableToolbar;
                _adxRibbonContextMenuBtnBlacklistDomain.Enabled = enableToolbar;

                _adxCmdBarBtnMainWhitelistEmailAddress.Enabled = enableToolbar;
                _adxCmdBarBtnMainWhitelistDomain.Enabled = enableToolbar;
                _adxCmdBarBtnMainBlacklistEmailAddress.Enabled = enableToolbar;
                _adxCmdBarBtnMainBlacklistDomain.Enabled = enableToolbar;

                // The context-menu popups are hidden as well as disabled, so the PellaLor entry
                // disappears from right-click menus on disabled stores.
                _adxContextMenuPellaLor.Enabled = enableToolbar;
                _adxContextMenuPellaLor.Visible = enableToolbar;
                _adxRibbonContextMenuPellaLor.Enabled = enableToolbar;
                _adxRibbonContextMenuPellaLor.Visible = enableToolbar;
            }
            else if (e != null && e.Message == WM_ENABLE_EVENTHANDLING)
            {
                EnableEventHandling();
            }
            else if (e != null && e.Message == WM_SHOW_FIRST_TIME_SENDRECEIVEINFORMATION_MESSAGEBOX)
            {
                // The form is created by type and disposed by ShowDialog(Type, ...); the flag
                // below is cleared only after the dialog closes, so the box is shown once per
                // configuration.
                ShowDialog(typeof(FirstTimeSendReceiveInformationMessageBox), ButtonClickViewOriginatorEnum.Explorer);
                AddinConfiguration.FirstTimeStartup = false;
            }
            else if (e != null && e.Message == WM_SHOW_CACHE_MODE_WARNING)
            {
                // Answering Yes switches the Exchange cache mode off through SettingsManager; any
                // other result leaves it unchanged.
                using (var frm = new CacheModeWarning())
                {
                    ShowDialog(frm, ButtonClickViewOriginatorEnum.Explorer);
                    if (frm.DialogResult == DialogResult.Yes)
                    {
                        ObjectContainer.ResolveSingleton<SettingsManager>(true).SetExchangeCacheMode(ExchangeCacheModeEnum.Disabled);
                    }
                }
            }
            else if (e != null && e.Message == WM_CHECK_WITH_SERVER_IF_ENABLED)
            {
                CheckWithServerIfEnabled();
            }
            else if (e != null && e.Message == WM_MAIN_LOGO_CHANGED)
            {
                // Setting ImageLocation makes the PictureBox load the image from the configured
                // path.
                _picMainLogo.ImageLocation = AddinConfiguration.MainLogoPath;
            }
            else if (e != null && e.Message == WM_UPDATE_AVAILABLE)
            {
                DisplayUpdateAvailableInformation();
            }
            else if (e != null && e.Message == WM_WEB_PROXY_URL_CHANGED)
            {
                CheckWebProxyUrlValue();
            }
            else if (e != null && e.Message == WM_SIMULATE_CLICK_ON_SENDRECEIVE)
            {
                SimultateClickOnSendReceive();
            }
            else if (e != null && (e.Message == WM_APPLY_MAIL_ACTIONS_IN_EXPLORER_WINDOW && _applyMailActionManager != null))
            {
                // One step of the explorer apply loop: ProcessEmail reads the next selected item
                // and then either posts this message again or finishes.
                _applyMailActionManager.ProcessEmail(this);
            }
            else if (e != null && (e.Message == WM_START_APPLY_MAIL_ACTIONS_IN_EXPLORER_WINDOW && _applyMailActionManager != null))
            {
                // StartProcessing shows the progress dialog modally, so this branch does not
                // return until the loop ends and the STOP branch closes the form.
                _applyMailActionManager.StartProcessing(this, GetWindowWrapper(ButtonClickViewOriginatorEnum.Explorer));
            }
            else if (e != null && (e.Message == WM_STOP_APPLY_MAIL_ACTIONS_IN_EXPLORER_WINDOW && _applyMailActionManager != null))
            {
                // Disposing closes the progress form, which ends the modal ShowDialog in
                // StartProcessing; clearing the field makes later apply messages no-ops.
                _applyMailActionManager.Dispose();
                _applyMailActionManager = null;
            }
        }

        /// <summary>
        /// Hides and disables the three administration-module buttons, whatever the web proxy URL
        /// holds.
        /// </summary>
        private void CheckWebProxyUrlValue()
        {
            #region Controls
            _adxRibbonBtnMainAdministrationModule.Visible = false;
            _adxRibbonBtnMailReadAdministrationModule.Visible = false;
            _adxCmdBarBtnMainAdministrationModule.Visible = false;

            _adxRibbonBtnMainAdministrationModule.Enabled = false;
            _adxRibbonBtnMailReadAdministrationModule.Enabled = false;
            _adxCmdBarBtnMainAdministrationModule.Enabled = false;
            #endregion
        }

		/// <summary>
		/// Returns a WindowWrapper around the window handle of the active explorer or inspector,
		/// for use as a dialog owner. It returns null when there is no such window, when the handle
		/// is zero, or on any exception. The explorer or inspector COM wrapper is disposed in
		/// finally, and the WindowWrapper keeps only the raw handle.
		/// </summary>
		private WindowWrapper GetWindowWrapper(ButtonClickViewOriginatorEnum viewType)
		{
			ComWrapper<global::Outlook.Explorer> expl = null;
			ComWrapper<global::Outlook.Inspector> insp = null;
			try
			{
				var hwnd = IntPtr.Zero;
				switch (viewType)
				{
					case ButtonClickViewOriginatorEnum.Explorer:
					{
						expl = new ComWrapper<global::Outlook.Explorer>(OutlookApp.ActiveExplorer());
						if (expl.Ptr != null)
						{
							hwnd = GetOutlookWindowHandle(expl.Ptr);
						}
						break;
					}
					case ButtonClickViewOriginatorEnum.Inspector:
					{
						insp = new ComWrapper<global::Outlook.Inspector>(OutlookApp.ActiveInspector());
						if (insp.Ptr != null)
						{
							hwnd = GetOutlookWindowHandle(insp.Ptr);
						}
						break;
					}
				}

				// A zero handle, such as no active window of the requested kind, falls through to
				// the null return.
				if (hwnd != IntPtr.Zero)
				{
					return new WindowWrapper(hwnd);
				}
			}
			catch (Exception ex)
			{
				TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 1, "AddinModule.GetWindowWrapper() ; An error occurred: {0}", ex.Message);
			}
			finally
			{
				if(expl != null)
				{
					expl.Dispose();
					expl = null;
				}
				if (insp != null)
				{
					insp.Dispose();
					insp = null;
				}
			}

			// Callers treat null as "show the dialog without an owner".
			return null;
		}

		/// <summary>
		/// Creates a form of the given type with its parameterless constructor and disposes it when
		/// the dialog closes. A type that is not a Form throws an InvalidCastException here,
		/// outside the try in the overload below.
		/// </summary>
		private void ShowDialog(Type type, ButtonClickViewOriginatorEnum viewType)
		{
			using (var frm = (Form)Activator.CreateInstance(type))
			{
				ShowDialog(frm, viewType);
			}
		}

		/// <summary>
		/// Shows the form modally over the requested Outlook window if one is found, otherwise with
		/// no owner; exceptions are logged under the name SendMessageShowForm.
		/// </summary>
		private void ShowDialog(Form frm, ButtonClickViewOriginatorEnum viewType)
		{
			try
			{
				var windowWrapper = GetWindowWrapper(viewType);
				if (windowWrapper != null)
				{
					frm.ShowDialog(windowWrapper);
				}
				else
				{
					frm.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 1, "AddinModule.SendMessageShowForm() ; An error occurred: {0}", ex.Message);
			}
		}

        /// <summary>
        /// Queues the first-run information box from a background thread: after the delay it posts
        /// the message, and the handler shows the dialog. IsBackground lets the process exit
        /// without waiting for this thread.
        /// </summary>
        private void ShowFirstTimeSendReceiveInformationMessageBox()
        {
            var thread = new Thread(() =>
            {
                // Without the sleep there is a good chance that the message will never be shown
                Thread.Sleep(1500);
                SendMessage(WM_SHOW_FIRST_TIME_SENDRECEIVEINFORMATION_MESSAGEBOX, IntPtr.Zero, IntPtr.Zero);
            }) {Name = "ThreadShowFirstTimeSendReceiveInformationMessageBox", IsBackground = true};
            thread.Start();
        }

        /// <summary>
        /// Disposes the designer components through the base class first, then the image list, any
        /// apply-loop manager with its progress form, the registered singletons, and finally the
        /// held MAPIUtils COM object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (_imgList16x16 != null)
                {
                    _imgList16x16.Dispose();
                    _imgList16x16 = null;
                }

                if (_applyMailActionManager != null)
                {
                    _applyMailActionManager.Dispose();
                    _applyMailActionManager = null;
                }

                // SingletonDisposer.Current.Dispose is also called from AddinModule_AddinFinalize,
                // so it can run twice in one session.
                SingletonDisposer.Current.Dispose();

                // The static field is released only when it holds a COM object, then cleared so a
                // second Dispose does not release it again.
                if (_fixForIssueInOutlook != null && Marshal.IsComObject(_fixForIssueInOutlook))
                {
					Marshal.ReleaseComObject(_fixForIssueInOutlook);
					_fixForIssueInOutlook = null;
                }
            }
        }

        /// <summary>
        /// Passes the folder the explorer is switching to on to SettingsManager, which tracks the
        /// current store and mailbox. Errors are logged with their stack trace, and the folder's
        /// COM reference is released in finally whether or not the hand-off worked.
        /// </summary>
        private void _adxOutlookEvents_ExplorerBeforeFolderSwitch(object sender, ADXOlExplorerBeforeFolderSwitchEventArgs e)
        {
            object newFolder = null;
            try
            {
                newFolder = e.NewFolder;
                if (newFolder != null)
                {
                    // A folder that is not a MAPIFolder is passed as null, because of the "as"
                    // cast.
                    ObjectContainer.ResolveSingleton<SettingsManager>(true).OutlookExplorerBeforeFolderSwitch(newFolder as global::Outlook.MAPIFolder);
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "_adxOutlookEvents_ExplorerBeforeFolderSwitch failed ; {0} ; {1}", ex.Message, ex.StackTrace);
            }
            finally
            {
                if (newFolder != null && Marshal.IsComObject(newFolder))
                {
                    Marshal.ReleaseComObject(newFolder);
                    newFolder = null;
                }
            }
        }

        #region Ribbon and normal UI events
        /// <summary>
        /// Shared by three ribbon buttons: the context-menu and main explorer buttons act on the
        /// explorer selection, and the read-window button acts on the open inspector item; a sender
        /// that matches none of the three is ignored.
        /// </summary>
        private void RibbonBtnWhitelistEmailAddress_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            if (sender == _adxRibbonContextMenuBtnWhitelistEmailAddress)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Ribbon context menu Whitelist e-mail address clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Explorer, ToolbarCommandTypeEnum.WhitelistEmailAddress);
            }
            else if (sender == _adxRibbonBtnMainWhitelistEmailAddress)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Main ribbon Whitelist e-mail address clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Explorer, ToolbarCommandTypeEnum.WhitelistEmailAddress);
            }
            else if (sender == _adxRibbonBtnMailReadWhitelistEmailAddress)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Main read ribbon Whitelist e-mail address clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Inspector, ToolbarCommandTypeEnum.WhitelistEmailAddress);
            }
        }

        /// <summary>
        /// Same dispatch as the e-mail address handler, with the domain command; the sender decides
        /// between explorer and inspector.
        /// </summary>
        private void RibbonBtnWhitelistDomain_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            if (sender == _adxRibbonContextMenuBtnWhitelistDomain)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Ribbon context menu Whitelist domain clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Explorer, ToolbarCommandTypeEnum.WhitelistDomain);
            }
            else if (sender == _adxRibbonBtnMainWhitelistDomain)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Main ribbon Whitelist domain clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Explorer, ToolbarCommandTypeEnum.WhitelistDomain);
            }
            else if (sender == _adxRibbonBtnMailReadWhitelistDomain)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Main read ribbon Whitelist domain clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Inspector, ToolbarCommandTypeEnum.WhitelistDomain);
            }
        }

        /// <summary>
        /// Same three-way dispatch for blacklisting an e-mail address.
        /// </summary>
        private void RibbonBtnBlacklistEmailAddress_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            if (sender == _adxRibbonContextMenuBtnBlacklistEmailAddress)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Ribbon context menu Blacklist e-mail address clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Explorer, ToolbarCommandTypeEnum.BlacklistEmailAddress);
            }
            else if (sender == _adxRibbonBtnMainBlacklistEmailAddress)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Main ribbon Blacklist e-mail address clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Explorer, ToolbarCommandTypeEnum.BlacklistEmailAddress);
            }
            else if (sender == _adxRibbonBtnMailReadBlacklistEmailAddress)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Main read ribbon Blacklist e-mail address clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Inspector, ToolbarCommandTypeEnum.BlacklistEmailAddress);
            }
        }

        /// <summary>
        /// Same three-way dispatch for blacklisting a domain.
        /// </summary>
        private void RibbonBtnBlacklistDomain_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            if (sender == _adxRibbonContextMenuBtnBlacklistDomain)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Ribbon context menu Blacklist domain clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Explorer, ToolbarCommandTypeEnum.BlacklistDomain);
            }
            else if (sender == _adxRibbonBtnMainBlacklistDomain)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Main ribbon Blacklist domain clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Explorer, ToolbarCommandTypeEnum.BlacklistDomain);
            }
            else if (sender == _adxRibbonBtnMailReadBlacklistDomain)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Main read ribbon Blacklist domain clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Inspector, ToolbarCommandTypeEnum.BlacklistDomain);
            }
        }

        /// <summary>
        /// Classic command-bar handler shared by the context menu and the More popup; both act on
        /// the explorer selection, and the log message records which one was clicked.
        /// </summary>
        private void BtnWhitelistEmailAddress_OnClick(object sender)
        {
            if (sender == _adxContextMenuBtnWhitelistEmailAddress)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Context menu Whitelist e-mail address clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Explorer, ToolbarCommandTypeEnum.WhitelistEmailAddress);
            }
            else if (sender == _adxCmdBarBtnMainWhitelistEmailAddress)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Command bar Whitelist e-mail address clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Explorer, ToolbarCommandTypeEnum.WhitelistEmailAddress);
            }
        }

        private void BtnWhitelistDomain_OnClick(object sender)
        {
            if (sender == _adxContextMenuBtnWhitelistDomain)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Context menu Whitelist domain clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Explorer, ToolbarCommandTypeEnum.WhitelistDomain);
            }
            else if (sender == _adxCmdBarBtnMainWhitelistDomain)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Command bar Whitelist domain clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Explorer, ToolbarCommandTypeEnum.WhitelistDomain);
            }
        }

        private void BtnBlacklistEmailAddress_OnClick(object sender)
        {
            if (sender == _adxContextMenuBtnBlacklistEmailAddress)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Context menu Blacklist e-mail address clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Explorer, ToolbarCommandTypeEnum.BlacklistEmailAddress);
            }
            else if (sender == _adxCmdBarBtnMainBlacklistEmailAddress)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Command bar Blacklist e-mail address clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Explorer, ToolbarCommandTypeEnum.BlacklistEmailAddress);
            }
        }

        private void BtnBlacklistDomain_OnClick(object sender)
        {
            if (sender == _adxContextMenuBtnBlacklistDomain)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Context menu Blacklist domain clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Explorer, ToolbarCommandTypeEnum.BlacklistDomain);
            }
            else if (sender == _adxCmdBarBtnMainBlacklistDomain)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Command bar Blacklist domain clicked");
                HandleContextMenuMailAction(ButtonClickViewOriginatorEnum.Explorer, ToolbarCommandTypeEnum.BlacklistDomain);
            }
        }

        private void _picMainLogo_Click(object sender, EventArgs e)
        {
            TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Main Logo clicked");
            try
            {
                // Format url
                var settings = ObjectContainer.ResolveSingleton<SettingsManager>(true);
                var smtpAddress = settings.CurrentSmtpAddress;

                var url = AddinConfiguration.GetLogoClickUrl(smtpAddress);
                // An empty configured URL falls back to a fixed default address.
                if (string.IsNullOrEmpty(url))
                {
                    url = "http://www.pellalor.example";
                }
                else
                {
                    if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    {
                        url = "http://" + url;
                    }
                }

                var uri = new Uri (url);
                // Uri.Port is the default port when none is written, so the output always contains
                // an explicit port.
                var url2 = string.Format("{0}://{1}:{2}", uri.Scheme, uri.Host, uri.Port);

                TraceManager.TraceSource.TraceInformation("Opening browser \"{0}\"", url2);
                ProcessHelper.LaunchBrowser(url2);
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "AddinModule._picMainLogo_Click :: Exception :: {0}\n{1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// The explorer ribbon's Configuration button opens the dialog over the active explorer.
        /// </summary>
        private void RibbonBtnMainConfiguration_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Main ribbon configuration clicked");
			ShowConfiguration(ButtonClickViewOriginatorEnum.Explorer);
        }

        /// <summary>
        /// The main ribbon's administration-module button opens the browser; the button itself
        /// stays hidden after startup.
        /// </summary>
        private void RibbonBtnMainOpenAdministrationModule_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Main ribbon open administration module clicked");
            OpenAdministrationModule();
        }

        /// <summary>
        /// The read-window Configuration button opens the dialog over the active inspector.
        /// </summary>
        private void RibbonBtnMailReadConfiguration_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Ribbon mail read configuration clicked");
			ShowConfiguration(ButtonClickViewOriginatorEnum.Inspector);
        }

        private void RibbonBtnMailReadOpenAdministrationModule_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Ribbon mail read open administration module clicked");
            OpenAdministrationModule();
        }

        private void CmdBarBtnConfiguration_Click(object sender)
        {
            TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Command bar configuration clicked");
			ShowConfiguration(ButtonClickViewOriginatorEnum.Explorer);
        }

        private void CmdBarBtnAdministrationModule_Click(object sender)
        {
            TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Command bar open administration module clicked");
            OpenAdministrationModule();
        }

        /// <summary>
        /// The sender check limits the action to the classic Block button that this handler was
        /// wired to.
        /// </summary>
        private void CmdBarBtnBlock_Click(object sender)
        {
            if (sender == _adxCmdBarBtnMainBlock)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Command bar block clicked");
                BlockEmails(ButtonClickViewOriginatorEnum.Explorer);
            }
        }

        private void CmdBarBtnUnblock_Click(object sender)
        {
            if (sender == _adxCmdBarBtnMainUnblock)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Command bar unblock clicked");
                UnblockEmails(ButtonClickViewOriginatorEnum.Explorer);
            }
        }

        private void CmdBarBtnEmptyPellaLor_Click(object sender)
        {
            if (sender == _adxCmdBarBtnMainEmptyPellaLor)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Command bar empty PellaLor clicked");
                EmptySPAMFolder(ButtonClickViewOriginatorEnum.Explorer);
            }
        }

        /// <summary>
        /// Dump as EML from the classic context menu; the ribbon context-menu handler calls the
        /// same method.
        /// </summary>
        private void BtnDumpEML_OnClick(object sender)
        {
            DumpEML();
        }

        /// <summary>
        /// Shared by the explorer and read ribbons; the sender decides whether the explorer
        /// selection or the open inspector item is blocked.
        /// </summary>
        private void RibbonBtnBlock_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            if (sender == _adxRibbonBtnMainBlock)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Main ribbon block clicked");
                BlockEmails(ButtonClickViewOriginatorEnum.Explorer);
            }
            else if (sender == _adxRibbonBtnMailReadBlock)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Mail read ribbon block clicked");
                BlockEmails(ButtonClickViewOriginatorEnum.Inspector);
            }
        }

        private void RibbonBtnUnblock_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            if (sender == _adxRibbonBtnMainUnblock)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Main ribbon unblock clicked");
                UnblockEmails(ButtonClickViewOriginatorEnum.Explorer);
            }
            else if (sender == _adxRibbonBtnMailReadUnblock)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Mail read ribbon unblock clicked");
                UnblockEmails(ButtonClickViewOriginatorEnum.Inspector);
            }
        }

        private void RibbonBtnEmptyPellaLor_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            if (sender == _adxRibbonBtnMainEmptyPellaLor)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Main ribbon empty PellaLor clicked");
                EmptySPAMFolder(ButtonClickViewOriginatorEnum.Explorer);
            }
            else if (sender == _adxRibbonBtnMailReadEmptyPellaLor)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Information, 0, "Mail read ribbon empty PellaLor clicked");
                EmptySPAMFolder(ButtonClickViewOriginatorEnum.Inspector);
            }
        }

        private void RibbonBtnDumpEML_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            DumpEML();
        }

        /// <summary>
        /// Both Analyze buttons pass the explorer view.
        /// </summary>
        private void BtnAnalyze_OnClick(object sender)
        {
            AnalyzeEmails(ButtonClickViewOriginatorEnum.Explorer);
        }

        private void RibbonBtnAnalyze_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            AnalyzeEmails(ButtonClickViewOriginatorEnum.Explorer);
        }
        #endregion

        /// <summary>
        /// Language id taken from the registered ToolbarEnvironment; the static
        /// ApplyMailActionManager constructor uses it for the progress text.
        /// </summary>
        private static int LanguageID
        {
            get
            {
                return ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true).LanguageID;
            }
        }

		/// <summary>
		/// Shows the configuration form modally over the requested window. Update-check handling is
		/// stopped first and restarted in finally, so it resumes even when the form throws. The
		/// form is disposed in finally as well.
		/// </summary>
		private void ShowConfiguration(ButtonClickViewOriginatorEnum viewType)
		{
			ConfigurationForm frm = null;
			try
			{
				// Update checks are paused while the dialog is open; the matching Begin call in
				// finally restores them.
				ObjectContainer.ResolveSingleton<AddinBackgroundWorker>(true).EndUpdateCheckHandling();
				var windowWrapper = GetWindowWrapper(viewType);

				frm = new ConfigurationForm();
				if (windowWrapper != null)
				{
					frm.ShowDialog(windowWrapper);
				}
				else
				{
					frm.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "ShowConfiguration exception :: " + ex.Message);
			}
			finally
			{
				if (frm != null)
				{
					frm.Dispose();
					frm = null;
				}
				ObjectContainer.ResolveSingleton<AddinBackgroundWorker>(true).BeginUpdateCheckHandling();
			}
		}

        /// <summary>
        /// Opens the administration module in a browser using the mailbox's web proxy URL reduced
        /// to scheme, host and port. When no URL is configured, nothing happens. A URL that Uri
        /// cannot parse throws and is logged.
        /// </summary>
        private static void OpenAdministrationModule()
        {
            try
            {
                // Format url
                var settings = ObjectContainer.ResolveSingleton<SettingsManager>(true);
                var smtpAddress = settings.CurrentSmtpAddress;

                var url = AddinConfiguration.GetWebProxyUrl(smtpAddress);
                if (!string.IsNullOrEmpty(url))
                {
                    var uri = new Uri (url);
                    // Path and query are dropped; for example a URL with a path and port 8443
                    // opens only at its host and port 8443.
                    var url2 = string.Format("{0}://{1}:{2}", uri.Scheme, uri.Host, uri.Port);

					TraceManager.TraceSource.TraceInformation("Opening Administration Module running on \"{0}\"", url2);
					ProcessHelper.LaunchBrowser(url2);
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "OpenAdministrationModule :: Exception :: {0}\n{1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks SettingsManager to empty the spam folder. The viewType argument does not affect
        /// what happens.
        /// </summary>
        private static void EmptySPAMFolder(ButtonClickViewOriginatorEnum viewType)
        {
        	var settings = ObjectContainer.ResolveSingleton<SettingsManager>(true);
			if (settings != null)
			{
				settings.EmptyPellaLorFolder();
			}
        }

        #region Apply mail action

        /// <summary>
        /// Sender address output can be:
        /// - domain if type is Whitelist domain or Blacklist domain, and server address is valid
        /// - email address, if blacklist email address or whitelist email address, and email requested is valid
        /// - null on error
        /// </summary>
        /// <param name="actionType">Type of action</param>
        /// <param name="item">Email item</param>
        /// <returns>Email or domain</returns>
        private static string GetSenderAddress(ToolbarCommandTypeEnum actionType, global::Outlook.MailItem item)
        {
            // The Redemption wrapper reads the sender through MAPI properties instead of the
            // Outlook object model; the existing note above explains why the object-model
            // properties are avoided.
            SafeMailItem safeMailItem = null;
            PellaLor.Exchange.Platform.Exchange.Client.Redemption.AddressEntry senderEntry = null;

            // Use another way to find sender than MailItem.SenderEmailAddress /
            // MailItem.SenderEmailType / MailItem.SenderName property. The
            // behaviour was different when using Exchange account than the recipient
            // is in the forest (depending on Outlook 2010 version - fine if using
            // 14.0.6123.5001). Using SafeMailItem.SenderEmailAddress is fine as well.

            try
            {
                safeMailItem = RedemptionLoader.new_SafeMailItem();
                safeMailItem.Item = item;

                // The sender address type decides how the SMTP address is read; an empty or
                // missing type skips straight to the null return.
                var sndType = safeMailItem.get_Fields(MapiPropertyTypeEnum.PidTagSenderAddressType.FullPropertyValue) as string;
                if (!string.IsNullOrEmpty(sndType))
                {
                    senderEntry = safeMailItem.Sender;
                    if (senderEntry != null)
                    {
                        string sndAddress = null;
                        // For SMTP senders the entry's Address is already the SMTP address.
                        if (Functions.StringCompareIgnoreCase(sndType, "SMTP"))
                        {
                            sndAddress = senderEntry.Address;
                        }
                        else if (Functions.StringCompareIgnoreCase(sndType, "EX"))
                        {
                            // For Exchange ("EX") senders the SMTP address is read from the
                            // entry's SMTP address property; any other address type leaves
                            // sndAddress null.
                            sndAddress = senderEntry.get_Fields(MapiPropertyTypeEnum.PidTagSmtpAddress.FullPropertyValue) as string;
                        }

                        if (!string.IsNullOrEmpty(sndAddress))
                        {
                            // Trimmed and lowercased before validation, so " MixedCase@Host " is
                            // validated and returned in lowercase with no spaces.
                            sndAddress = sndAddress.Trim().ToLower();
                            if (MailStrategy.ValidateEmail(sndAddress))
                            {
                                // Domain actions return only the Domain part reported by
                                // MailStrategy.SplitEmailAddress; an empty split gives null. Every
                                // other action returns the whole address.
                                if (actionType == ToolbarCommandTypeEnum.BlacklistDomain || actionType == ToolbarCommandTypeEnum.WhitelistDomain)
                                {
                                    var split = MailStrategy.SplitEmailAddress(sndAddress);
                                    if (!split.IsEmpty)
                                    {
                                        return split.Domain;
                                    }
                                }
                                else
                                {
                                    return sndAddress;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // The sender entry and the safe item are released on every path, including the
                // early returns above.
                if (senderEntry != null && Marshal.IsComObject(senderEntry))
                {
                    Marshal.ReleaseComObject(senderEntry);
                    senderEntry = null;
                }
                if (safeMailItem != null && Marshal.IsComObject(safeMailItem))
                {
                    Marshal.ReleaseComObject(safeMailItem);
                    safeMailItem = null;
                }
            }
            return null;
        }

        /// <summary>
        /// Sender address output can be:
        /// - domain if type is Whitelist domain or Blacklist domain, and server address is valid
        /// - email address, if blacklist email address or whitelist email address, and email requested is valid
        /// - null on error
        /// </summary>
        /// <param name="actionType">Type of action</param>
        /// <param name="item">Email item</param>
        /// <returns>Email or domain</returns>
        private static string GetSenderAddress(ToolbarCommandTypeEnum actionType, global::Outlook.PostItem item)
        {
            // Same sender lookup as the MailItem overload, done through a Redemption SafePostItem
            // for post items; the rules for address type, normalisation and domain split are the
            // same.
            SafePostItem safeMailItem = null;
            PellaLor.Exchange.Platform.Exchange.Client.Redemption.AddressEntry senderEntry = null;
            
            // Use another way to find sender than MailItem.SenderEmailAddress /
            // MailItem.SenderEmailType / MailItem.SenderName property. The
            // behaviour was different when using Exchange account than the recipient
            // is in the forest (depending on Outlook 2010 version - fine if using
            // 14.0.6123.5001). Using SafeMailItem.SenderEmailAddress is fine as well.

            try
            {
                safeMailItem = RedemptionLoader.new_SafePostItem();
                safeMailItem.Item = item;

                var sndType = safeMailItem.get_Fields(MapiPropertyTypeEnum.PidTagSenderAddressType.FullPropertyValue) as string;
                if (!string.IsNullOrEmpty(sndType))
                {
                    senderEntry = safeMailItem.Sender;
                    if (senderEntry != null)
                    {
                        string sndAddress = null;
                        if (Functions.StringCompareIgnoreCase(sndType, "SMTP"))
                        {
                            sndAddress = senderEntry.Address;
                        }
                        else if (Functions.StringCompareIgnoreCase(sndType, "EX"))
                        {
                            sndAddress = senderEntry.get_Fields(MapiPropertyTypeEnum.PidTagSmtpAddress.FullPropertyValue) as string;
                        }
                        
                        if (!string.IsNullOrEmpty(sndAddress))
                        {
                            sndAddress = sndAddress.Trim().ToLower();
                            if (MailStrategy.ValidateEmail(sndAddress))
                            {
                                if (actionType == ToolbarCommandTypeEnum.BlacklistDomain || actionType == ToolbarCommandTypeEnum.WhitelistDomain)
                                {
                                    var split = MailStrategy.SplitEmailAddress(sndAddress);
                                    if (!split.IsEmpty)
                                    {
                                        return split.Domain;
                                    }
                                }
                                else
                                {
                                    return sndAddress;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (senderEntry != null && Marshal.IsComObject(senderEntry))
                {
                    Marshal.ReleaseComObject(senderEntry);
                    senderEntry = null;
                }
                if (safeMailItem != null && Marshal.IsComObject(safeMailItem))
                {
                    Marshal.ReleaseComObject(safeMailItem);
                    safeMailItem = null;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects sender addresses, or domains for the domain actions, from the explorer
        /// selection or the open inspector item. It passes them with the command and the current
        /// mailbox to SettingsManager and starts a send/receive when SettingsManager reports that
        /// it fired the event. Items that are neither mail nor post, and senders with no valid
        /// address, are skipped. Nothing is sent when no address remains, and any exception is
        /// logged.
        /// </summary>
        private void HandleContextMenuMailAction(ButtonClickViewOriginatorEnum viewType, ToolbarCommandTypeEnum actionType)
        {
            try
            {
                string[] addressList = null;
                switch (viewType)
                {
                    case ButtonClickViewOriginatorEnum.Explorer:
                        {
                            using (var expl = new ComWrapper<global::Outlook.Explorer>(OutlookApp.ActiveExplorer()))
                            {
                                if (expl.Ptr != null)
                                {
                                    // An empty selection leaves addressList null, so no event is
                                    // fired.
                                    var count = expl.Ptr.Selection.Count;
                                    if (count != 0)
                                    {
                                        object item = null;
                                        var list = new List<string>(count);
                                        try
                                        {
                                            // Raising count by one turns the 1-based loop into i =
                                            // 1..Count; with two selected items i takes 1 and 2.
                                            count += 1;
                                            for (var i = 1; i != count; i++)
                                            {
                                                // Each new item replaces the previous reference in
                                                // the same variable.
                                                item = expl.Ptr.Selection.Item(i);
                                                if (item != null)
                                                {
                                                    if (item is global::Outlook.MailItem)
                                                    {
                                                        var address = GetSenderAddress(actionType, item as global::Outlook.MailItem);
                                                        if (!string.IsNullOrEmpty(address))
                                                        {
                                                            list.Add(address);
                                                        }
                                                    }
                                                    else if (item is global::Outlook.PostItem)
                                                    {
                                                        var address = GetSenderAddress(actionType, item as global::Outlook.PostItem);
                                                        if (!string.IsNullOrEmpty(address))
                                                        {
                                                            list.Add(address);
                                                        }
                                                    }
                                                }
                                            }

                                            if (list.Count != 0)
                                            {
                                                addressList = list.ToArray();
                                            }
                                        }
                                        finally
                                        {
                                            // This finally runs once, after the loop, and releases
                                            // the last item held.
                                            if (item != null && Marshal.IsComObject(item))
                                            {
                                                Marshal.ReleaseComObject(item);
                                                item = null;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case ButtonClickViewOriginatorEnum.Inspector:
                        {
                            using (var insp = new ComWrapper<global::Outlook.Inspector>(OutlookApp.ActiveInspector()))
                            {
                                object item = null;
                                try
                                {
                                    // The inspector path reads the one item shown in the active
                                    // inspector window.
                                    item = insp.Ptr.CurrentItem;
                                    if (item != null)
                                    {
                                        if (item is global::Outlook.MailItem)
                                        {
                                            var sndAddress = GetSenderAddress(actionType, item as global::Outlook.MailItem);
                                            if (!string.IsNullOrEmpty(sndAddress))
                                            {
                                                addressList = new[] { sndAddress };
                                            }
                                        }
                                        else if (item is global::Outlook.PostItem)
                                        {
                                            var sndAddress = GetSenderAddress(actionType, item as global::Outlook.PostItem);
                                            if (!string.IsNullOrEmpty(sndAddress))
                                            {
                                                addressList = new[] { sndAddress };
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    if (item != null && Marshal.IsComObject(item))
                                    {
                                        Marshal.ReleaseComObject(item);
                                        item = null;
                                    }
                                }
                            }
                        }
                        break;
                }

                // Duplicate addresses are kept, so two selected mails from the same sender pass
                // that address twice.
                if (addressList != null)
                {
                    var settings = ObjectContainer.ResolveSingleton<SettingsManager>(true);
                    var smtpAddress = settings.CurrentSmtpAddress;
                    // The send/receive runs only when SettingsManager reports that the event was
                    // fired.
                    var firedEvent = settings.FireToolbarEventToUserFilterSettings(actionType, addressList, smtpAddress);
                    if (firedEvent)
                    {
                        SimultateClickOnSendReceive();
                    }
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "HandleContextMenuMailAction failed ; eventType={0} ; {1}", actionType, ex.Message);
            }
        }

        /// <summary>
        /// Writes each selected mail or post item to EmlDump under the installation path, creating
        /// the folder if needed. Files are named by selection position, 1.eml, 2.eml and so on, so
        /// a later dump reuses those names. A failure on one item is logged and the loop goes on to
        /// the next.
        /// </summary>
        private void DumpEML()
        {
            try
            {
                using (var expl = new ComWrapper<global::Outlook.Explorer>(OutlookApp.ActiveExplorer()))
                {
                    if (expl.Ptr != null)
                    {
                        var count = expl.Ptr.Selection.Count;
                        if (count != 0)
                        {
                            object item = null;
                            try
                            {
                                // The folder is created only when at least one item is selected.
                                var folder = System.IO.Path.Combine(AddinConfiguration.InstallationPath, "EmlDump");
                                DirectoryHelper.DirectoryEnsureExists(folder);

                                count += 1;
                                for (var i = 1; i != count; i++)
                                {
                                    item = expl.Ptr.Selection.Item(i);
                                    if (item != null)
                                    {
                                        if (item is global::Outlook.MailItem)
                                        {
                                            try
                                            {
                                                using (var safeMailItem = new ComWrapper<SafeMailItem>(RedemptionLoader.new_SafeMailItem()))
                                                {
                                                    safeMailItem.Ptr.Item = item;
                                                    // The safe item is wrapped in ComWrapper and
                                                    // released after each save.
                                                    safeMailItem.Ptr.SaveAs(System.IO.Path.Combine(folder, i + ".eml"), WM_USER);
                                                }
                                            }
                                            catch(Exception ex)
                                            {
                                                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "DumpEML failed ; {0}", ex.Message);
                                            }
                                        }
                                        else if (item is global::Outlook.PostItem)
                                        {
                                            try
                                            {
                                                using (var safeMailItem = new ComWrapper<SafePostItem>(RedemptionLoader.new_SafePostItem()))
                                                {
                                                    safeMailItem.Ptr.Item = item;
                                                    safeMailItem.Ptr.SaveAs(System.IO.Path.Combine(folder, i + ".eml"), WM_USER);
                                                }
                                            }
                                            catch(Exception ex)
                                            {
                                                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "DumpEML failed ; {0}", ex.Message);
                                            }
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                if (item != null && Marshal.IsComObject(item))
                                {
                                    Marshal.ReleaseComObject(item);
                                    item = null;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "DumpEML failed ; {0}", ex.Message);
            }
        }

        private void AnalyzeEmails(ButtonClickViewOriginatorEnum viewType)
        {
            try
            {
                switch (viewType)
                {
                    case ButtonClickViewOriginatorEnum.Explorer:
                        {
                        }
                        break;
                    case ButtonClickViewOriginatorEnum.Inspector:
                        {
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "AnalyzeEmails failed ; {0} ; {1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Block and Unblock differ only in the command passed to ApplyMailAction.
        /// </summary>
        private void BlockEmails(ButtonClickViewOriginatorEnum viewType)
        {
            ApplyMailAction(viewType, ToolbarCommandTypeEnum.BlockEmail);
        }

        private void UnblockEmails(ButtonClickViewOriginatorEnum viewType)
        {
            ApplyMailAction(viewType, ToolbarCommandTypeEnum.UnblockEmail);
        }
        
        /// <summary>
        /// For the explorer, starts the message-driven apply loop: an ApplyMailActionManager is
        /// created for the selection size and START is posted, and the collecting and applying
        /// happen later in ProcessEmail. For the inspector, it applies the action at once to the
        /// open item and closes it on success. MailAlreadyInInbox leads to a warning box over the
        /// originating window.
        /// </summary>
        private void ApplyMailAction(ButtonClickViewOriginatorEnum viewType, ToolbarCommandTypeEnum actionType)
        {
            var retval = ApplyActionReturnValueEnum.Success;
            try
            {
                switch (viewType)
                {
                    case ButtonClickViewOriginatorEnum.Explorer:
                        {
                            // step records how far the explorer checks got, so that a failure log
                            // shows which COM call threw, for example step=5 when reading
                            // Selection failed.
                            var step = 1;
                            global::Outlook._Application app = null;
                            ComWrapper<global::Outlook.Explorer> expl = null;
                            try
                            {
                                app = OutlookApp;
                                step = 2;
                                if (app != null)
                                {
                                    step = 3;
                                    expl = new ComWrapper<global::Outlook.Explorer>(app.ActiveExplorer());
                                    step = 4;
                                    if (expl.Ptr != null)
                                    {
                                        step = 5;
                                        Selection sel = expl.Ptr.Selection;
                                        step = 6;
                                        if (sel != null)
                                        {
                                            step = 7;
                                            var count = sel.Count;
                                            step = 8;
                                            if (count != 0)
                                            {
                                                // Only the count is captured now; the items
                                                // themselves are read one at a time later through
                                                // Selection.Item, as the apply messages arrive.
                                                _applyMailActionManager = new ApplyMailActionManager(actionType, count);
                                                SendMessage(WM_START_APPLY_MAIL_ACTIONS_IN_EXPLORER_WINDOW, IntPtr.Zero, IntPtr.Zero);
                                            }
                                        }
                                        else
                                        {
                                            // A null Selection, explorer or application is turned
                                            // into an exception so that the catch below logs it
                                            // with the step reached.
                                            throw new Exception("Failed to acquire Explorer.Selection");
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("Failed to acquire ActiveExplorer()");
                                    }
                                }
                                else
                                {
                                    throw new Exception("Failed to acquire Outlook.Application");
                                }
                            }
                            catch (Exception ex)
                            {
                                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "ApplyMailAction failed ; viewType={0} ; actionType={1} ; step={2} ; {3} ; {4}", viewType, actionType, step, ex.Message, ex.StackTrace);
                                retval = ApplyActionReturnValueEnum.Error;
                            }
                            finally
                            {
                                if (expl != null)
                                {
                                    expl.Dispose();
                                    expl = null;
                                }
                                app = null;
                            }
                        }
                        break;
                    case ButtonClickViewOriginatorEnum.Inspector:
                        {
                            using (var insp = new ComWrapper<global::Outlook.Inspector>(OutlookApp.ActiveInspector()))
                            {
                                object item = null;
                                try
                                {
                                    item = insp.Ptr.CurrentItem;
                                    if (item != null)
                                    {
                                        if (item is global::Outlook.MailItem)
                                        {
                                            var con = item as global::Outlook.MailItem;
                                            var entryIDList = new List<string>(1);
                                            // The inspector path always has exactly one entry id,
                                            // so the apply call below always runs for a mail or
                                            // post item.
                                            entryIDList.Add(con.EntryID);

                                            var sndAddress = GetSenderAddress(actionType, con);
                                            var addressList = new List<string>(1);
                                            if (!string.IsNullOrEmpty(sndAddress))
                                            {
                                                addressList.Add(sndAddress);
                                            }

                                            if (entryIDList.Count != 0)
                                            {
                                                // Calls the static overload synchronously, passing
                                                // the collected entry ids and the sender addresses
                                                // as an array.
                                                retval = ApplyMailAction(actionType, entryIDList, addressList.ToArray());
                                            }
                                            else
                                            {
                                                retval = ApplyActionReturnValueEnum.NoValidEmailsToProcess;
                                            }

                                            if (retval == ApplyActionReturnValueEnum.Success)
                                            {
                                                // A successful action discards any changes to the
                                                // item and closes it, which closes the inspector
                                                // window.
                                                con.Close(OlInspectorClose.olDiscard);//close this inspector!
                                            }
                                        }
                                        else if (item is global::Outlook.PostItem)
                                        {
                                            var con = item as global::Outlook.PostItem;
                                            var entryIDList = new List<string>(1);
                                            entryIDList.Add(con.EntryID);

                                            var sndAddress = GetSenderAddress(actionType, con);
                                            var addressList = new List<string>(1);
                                            if (!string.IsNullOrEmpty(sndAddress))
                                            {
                                                addressList.Add(sndAddress);
                                            }

                                            if (entryIDList.Count != 0)
                                            {
                                                retval = ApplyMailAction(actionType, entryIDList, addressList.ToArray());
                                            }
                                            else
                                            {
                                                retval = ApplyActionReturnValueEnum.NoValidEmailsToProcess;
                                            }
                                            if (retval == ApplyActionReturnValueEnum.Success)
                                            {
                                                con.Close(OlInspectorClose.olDiscard);//close this inspector!
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    if (item != null && Marshal.IsComObject(item))
                                    {
                                        Marshal.ReleaseComObject(item);
                                        item = null;
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "ApplyMailAction failed ; viewType={0} ; actionType={1} ; {2} ; {3}", viewType, actionType, ex.Message, ex.StackTrace);
                // An exception outside the per-view handling also tears down any manager already
                // created, closing its progress form.
                if(_applyMailActionManager != null)
                {
                    _applyMailActionManager.Dispose();
                    _applyMailActionManager = null;
                }
            }

            // Only the inspector path can set this result here; for the explorer the warning is
            // shown at the end of ProcessEmail.
            if (retval == ApplyActionReturnValueEnum.MailAlreadyInInbox)
            {
                // Fallback language id used when no ToolbarEnvironment is resolved.
                var languageId = 2057;
                var toolbarEnvironment = ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true);
                if (toolbarEnvironment != null)
                {
                    languageId = toolbarEnvironment.LanguageID;
                }

                var windowWrapper = GetWindowWrapper(viewType);
                if (windowWrapper != null)
                {
                    MessageBox.Show(windowWrapper, AddinModuleTextResources.GetText(languageId, AddinModuleTextResources.SID.NoChangeMailInIncomming), AddinConfiguration.ProductShortName(languageId), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Hands the command, entry ids and extra data to SettingsManager.ApplyMailAction; the
        /// static method is shared by the inspector path and the apply loop.
        /// </summary>
        private static ApplyActionReturnValueEnum ApplyMailAction(ToolbarCommandTypeEnum actionType, List<string> entryIDList, object data)
        {
            return ObjectContainer.ResolveSingleton<SettingsManager>(true).ApplyMailAction(actionType, entryIDList, data, true);
        }

        /// <summary>
        /// Drives a multi-item explorer action as a chain of posted messages, so that a modal
        /// progress dialog stays responsive. Each APPLY message reads one selected item into the
        /// entry-id and address lists. After the last item, the collected action runs on a
        /// thread-pool thread, and STOP is posted to close the dialog. The add-in owns the instance
        /// through _applyMailActionManager and disposes it on STOP.
        /// </summary>
        [ComVisible(false)]
        private sealed class ApplyMailActionManager : IDisposable
        {
            /// <summary>
            /// Progress dialog shown modally by StartProcessing; Dispose closes it, which ends that
            /// modal call.
            /// </summary>
            private ApplyMailActionsForm _progressForm;
            private readonly ToolbarCommandTypeEnum _actionType;
            private readonly List<string> _entryIDList;
            /// <summary>
            /// Holds only the non-empty sender addresses, so it can be shorter than _entryIDList,
            /// and the two lists are not aligned by index.
            /// </summary>
            private readonly List<string> _addressList;
            /// <summary>
            /// Selection size at the start; the loop ends when _currentCount reaches it, even if
            /// the selection changes meanwhile.
            /// </summary>
            private readonly int _selectionCount;
            private readonly int _totalProgressCount;
            private int _currentCount;
            private WindowWrapper _parentWindow;

            internal ApplyMailActionManager(ToolbarCommandTypeEnum actionType, int selectionCount)
            {
                _currentCount = 0;
                _actionType = actionType;
                _entryIDList = new List<string>(selectionCount);
                _addressList = new List<string>(selectionCount);
                _selectionCount = selectionCount;
                // Progress units are three per item, and reading the items fills the first third
                // of the bar; for example 4 items give 12 units, and the fourth read runs from 25
                // to 33 percent.
                _totalProgressCount = selectionCount * 3;

                _progressForm = new ApplyMailActionsForm();
                _progressForm.WaitText = AddinModuleTextResources.GetText(LanguageID, AddinModuleTextResources.SID.Action) + "...";
                // The bar starts at 0 of 100 before the dialog opens.
                _progressForm.SetProgress(0, 100, 0);
            }

            /// <summary>
            /// Records the owner window for later message boxes, posts the first APPLY, then blocks
            /// in ShowDialog until Dispose closes the form; the first APPLY is handled while the
            /// dialog is up.
            /// </summary>
            internal void StartProcessing(AddinModule addinModule, WindowWrapper parentWindow)
            {
                _parentWindow = parentWindow;
                addinModule.SendMessage(WM_APPLY_MAIL_ACTIONS_IN_EXPLORER_WINDOW, IntPtr.Zero, IntPtr.Zero);
                _progressForm.ShowDialog(parentWindow);
            }

            /// <summary>
            /// Handles one APPLY message. It advances the progress range, increments _currentCount,
            /// reads the item at that 1-based position from the current explorer selection, and
            /// adds its entry id and sender address. After the last item it either runs the action
            /// on the thread pool or posts STOP; otherwise it posts the next APPLY from the thread
            /// pool. retval is local to each call, so only a failure while reading the last item
            /// prevents the final apply.
            /// </summary>
            internal void ProcessEmail(AddinModule addinModule)
            {
                // With 3 items, total 9, the first call gives StartProgress(0, 11) and the third
                // gives StartProgress(22, 33), using integer division.
                _progressForm.StartProgress((_currentCount * 100) / _totalProgressCount, ((_currentCount + 1) * 100) / _totalProgressCount);
                _currentCount++;
                #region Email list items
                var retval = ApplyActionReturnValueEnum.Success;
                var step = 1;
                global::Outlook._Application app = null;
                ComWrapper<global::Outlook.Explorer> expl = null;
                try
                {
                    app = addinModule.OutlookApp;
                    step = 2;
                    if (app != null)
                    {
                        step = 3;
                        expl = new ComWrapper<global::Outlook.Explorer>(app.ActiveExplorer());
                        step = 4;
                        if (expl.Ptr != null)
                        {
                            step = 5;
                            Selection sel = expl.Ptr.Selection;
                            step = 6;
                            if (sel != null)
                            {
                                step = 7;
                                var count = sel.Count;
                                step = 8;
                                // When the live selection is empty or larger than at the start,
                                // the item is not read, but _currentCount has still advanced, so
                                // the loop ends on schedule.
                                if (count != 0 && count <= _selectionCount)
                                // Can be less when accessing e-mails in Deleted Items!?!?!
                                {
                                    object item = null;

                                    try
                                    {
                                        // _currentCount was incremented above, so on the first
                                        // call it is 1, matching Selection's 1-based indexing.
                                        item = sel.Item(_currentCount);
                                        if (item != null)
                                        {
                                            step = 10;
                                            if (item is global::Outlook.MailItem)
                                            {
                                                step = 11;
                                                _entryIDList.Add((item as global::Outlook.MailItem).EntryID);
                                                step = 12;
                                                var address = GetSenderAddress(_actionType, item as global::Outlook.MailItem);
                                                step = 13;
                                                if (!string.IsNullOrEmpty(address))
                                                {
                                                    step = 14;
                                                    _addressList.Add(address);
                                                }
                                                step = 15;
                                            }
                                            else if (item is global::Outlook.PostItem)
                                            {
                                                step = 16;
                                                _entryIDList.Add((item as global::Outlook.PostItem).EntryID);
                                                step = 17;
                                                var address = GetSenderAddress(_actionType, item as global::Outlook.PostItem);
                                                step = 18;
                                                if (!string.IsNullOrEmpty(address))
                                                {
                                                    step = 19;
                                                    _addressList.Add(address);
                                                }
                                                step = 20;
                                            }
                                            step = 21;
                                            // The item is released right after use; the finally
                                            // below covers the paths where an exception skips
                                            // this.
                                            if (Marshal.IsComObject(item)) Marshal.ReleaseComObject(item);
                                            step = 22;
                                            item = null;
                                        }
                                    }
                                    finally
                                    {
                                        if (item != null && Marshal.IsComObject(item))
                                        {
                                            Marshal.ReleaseComObject(item);
                                            item = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "ApplyMailActionManager.ProcessEmail failed ; actionType={0} ; step={1} ; {2} ; {3}", _actionType, step, ex.Message, ex.StackTrace);
                    retval = ApplyActionReturnValueEnum.Error;
                }
                finally
                {
                    if (expl != null)
                    {
                        expl.Dispose();
                        expl = null;
                    }
                    app = null;
                }

                step = 23;
                #endregion Email list items

                // All positions have been visited once _currentCount equals the starting selection
                // size.
                if (_selectionCount == _currentCount)
                {
                    #region Apply action
                    // The action runs only if the last read succeeded and at least one mail or
                    // post entry was collected; otherwise STOP is posted at once.
                    if (retval == ApplyActionReturnValueEnum.Success && _entryIDList.Count != 0)
                    {
                        // The rest of the bar, from the current position to 100, covers the apply
                        // step.
                        _progressForm.StartProgress(_progressForm.CurrentPosition, 100);
                        // The apply runs on a thread-pool thread; the captured step and retval are
                        // the locals of this call.
                        ThreadPool.QueueUserWorkItem(delegate(object param0)
                            {
                                Thread.Sleep(10);
                                try
                                {
                                    step = 24;
                                    // Entry ids and addresses go to SettingsManager as collected;
                                    // items that were not mail or post are simply missing from
                                    // both lists.
                                    retval = ApplyMailAction(_actionType, _entryIDList, _addressList.ToArray());
                                    step = 25;
                                }
                                catch (Exception ex)
                                {
                                    TraceManager.TraceSource.TraceEvent(TraceEventType.Error, 0, "ApplyMailActionManager.ProcessEmail failed ; actionType={0} ; step={1} ; {2} ; {3}", _actionType, step, ex.Message, ex.StackTrace);
                                    retval = ApplyActionReturnValueEnum.Error;
                                }

                                // The bar is set to full before the optional warning and STOP.
                                _progressForm.SetProgress(0, 100, 100);
                                Thread.Sleep(10);

                                // The warning is shown only when an owner window was captured in
                                // StartProcessing; with no owner it is skipped.
                                if (retval == ApplyActionReturnValueEnum.MailAlreadyInInbox)
                                {
                                    var languageId = 2057;
                                    var toolbarEnvironment = ObjectContainer.ResolveSingleton<ToolbarEnvironment>(true);
                                    if (toolbarEnvironment != null)
                                    {
                                        languageId = toolbarEnvironment.LanguageID;
                                    }

                                    if (_parentWindow != null)
                                    {
                                        MessageBox.Show(_parentWindow, AddinModuleTextResources.GetText(languageId, AddinModuleTextResources.SID.NoChangeMailInIncomming), AddinConfiguration.ProductShortName(languageId), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    }
                                }

                                // STOP disposes this manager and closes the form, which releases
                                // the modal call in StartProcessing.
                                addinModule.SendMessage(WM_STOP_APPLY_MAIL_ACTIONS_IN_EXPLORER_WINDOW, IntPtr.Zero, IntPtr.Zero);
                            });
                    }
                    else
                    {
                        // Nothing to apply: an empty list or a failed last read ends the loop
                        // without calling SettingsManager.
                        addinModule.SendMessage(WM_STOP_APPLY_MAIL_ACTIONS_IN_EXPLORER_WINDOW, IntPtr.Zero, IntPtr.Zero);
                    }
                    #endregion Apply action
                }
                else
                {
                    // The next APPLY is posted from a thread-pool thread after a 10 ms pause, not
                    // directly from this handler.
                    ThreadPool.QueueUserWorkItem(delegate(object param0)
                        {
                            Thread.Sleep(10);
                            addinModule.SendMessage(WM_APPLY_MAIL_ACTIONS_IN_EXPLORER_WINDOW, IntPtr.Zero, IntPtr.Zero);
                        });
                }
            }

            /// <summary>
            /// Standard dispose pattern; there is no finalizer, so the Dispose(false) path never
            /// runs here.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Stops the progress animation, closes and disposes the form, and clears it; a second
            /// Dispose does nothing.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (_progressForm != null)
                {
                    _progressForm.StopProgress();
                    _progressForm.Close();
                    _progressForm.Dispose();
                    _progressForm = null;
                }
            }
        }
        #endregion Apply mail action

        #region IAddinModule Members
	    /// <summary>
	    /// Explicit interface member that exposes the base module's OutlookProfileName to code
	    /// holding IAddinModule.
	    /// </summary>
	    string IAddinModule.OutlookProfileName
        {
            get { return OutlookProfileName; }
        }
        #endregion IAddinModule Members

        /// <summary>
        /// Which Outlook window a command came from: Explorer acts on the main window's selection,
        /// and Inspector acts on the single item open in its own window; GetWindowWrapper uses it
        /// to choose the dialog owner.
        /// </summary>
        [ComVisible(false)]
        private enum ButtonClickViewOriginatorEnum
        {
			Explorer,
			Inspector,
        }
	}
}
