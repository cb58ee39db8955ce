// Stand-in for Add-in Express' command-bar components (AddinExpress.MSO.ADXOlExplorerCommandBar, ADXContextMenu,
// ADXCommandBarButton, ADXCommandBarPopup, ADXCommandBarAdvancedControl; no Office host here), the classic (pre-ribbon)
// toolbar and context menu: components of the module's container holding what the add-in sets; the host renders
// them and raises a button's Click.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO {
    /// <summary>What the command bars (toolbar, context menu) share.</summary>
    public abstract class ADXCommandBar : Component {
        protected ADXCommandBar(IContainer container) {
            container.Add(this);
            Visible = true;
            Enabled = true;
        }

        public string CommandBarName { get; set; }
        public string CommandBarTag { get; set; }
        public ADXCommandBarControlCollection Controls { get; } = new ADXCommandBarControlCollection();
        /// <summary>Removed when the host closes.</summary>
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>A toolbar of the Outlook explorer.</summary>
    public class ADXOlExplorerCommandBar : ADXCommandBar {
        public ADXOlExplorerCommandBar(IContainer container)
            : base(container) {
        }

        /// <summary>The folders (by item type) the toolbar shows for.</summary>
        public ADXOlExplorerItemTypes ItemTypes { get; set; }
    }

    /// <summary>A built-in context menu the controls are added to.</summary>
    public class ADXContextMenu : ADXCommandBar {
        public ADXContextMenu(IContainer container)
            : base(container) {
        }

        public ADXOfficeHostApp SupportedApp { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
    }

    /// <summary>What the command-bar controls share.</summary>
    public abstract class ADXCommandBarControl : Component {
        protected ADXCommandBarControl(IContainer container) {
            container.Add(this);
            Visible = true;
            Enabled = true;
        }

        public string Caption { get; set; }
        public string ControlTag { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        /// <summary>A separator goes before the control.</summary>
        public bool BeginGroup { get; set; }
    }

    public class ADXCommandBarControlCollection : Collection<ADXCommandBarControl> {
    }

    public class ADXCommandBarButton : ADXCommandBarControl {
        public ADXCommandBarButton(IContainer container)
            : base(container) {
            Image = -1;
        }

        public ADXMsoButtonStyle Style { get; set; }
        public ImageList ImageList { get; set; }
        /// <summary>Index into ImageList; -1 for none.</summary>
        public int Image { get; set; }
        public Color ImageTransparentColor { get; set; }

        public event ADXClick_EventHandler Click;

        /// <summary>Host side: the user clicked the button.</summary>
        public void RaiseClick() {
            ADXClick_EventHandler handler = Click;
            if (handler != null) {
                handler(this);
            }
        }
    }

    /// <summary>A submenu.</summary>
    public class ADXCommandBarPopup : ADXCommandBarControl {
        public ADXCommandBarPopup(IContainer container)
            : base(container) {
        }

        public ADXCommandBarControlCollection Controls { get; } = new ADXCommandBarControlCollection();
    }

    /// <summary>A .NET control on a command bar.</summary>
    public class ADXCommandBarAdvancedControl : ADXCommandBarControl {
        public ADXCommandBarAdvancedControl(IContainer container)
            : base(container) {
        }

        public Control Control { get; set; }
    }
}
