// Stand-in for Add-in Express' ribbon components (AddinExpress.MSO.ADXRibbonTab, ADXRibbonGroup, ADXRibbonMenu,
// ADXRibbonButton, ADXRibbonContextMenu; no Office host here): components of the module's container holding what the
// add-in sets; the host renders them and raises a button's OnClick.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO {
    /// <summary>What the ribbon components share.</summary>
    public abstract class ADXRibbonComponent : Component {
        protected ADXRibbonComponent(IContainer container) {
            container.Add(this);
            Visible = true;
            Enabled = true;
            Image = -1;
        }

        public string Id { get; set; }
        public string Caption { get; set; }
        /// <summary>The ribbons (explorer, mail read, post read) the component shows in.</summary>
        public ADXRibbons Ribbons { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        public ImageList ImageList { get; set; }
        /// <summary>Index into ImageList; -1 for none.</summary>
        public int Image { get; set; }
        public Color ImageTransparentColor { get; set; }
    }

    public class ADXRibbonControls : Collection<ADXRibbonComponent> {
    }

    public class ADXRibbonTab : ADXRibbonComponent {
        public ADXRibbonTab(IContainer container)
            : base(container) {
        }

        /// <summary>The built-in tab the tab's controls go into (such as "TabMail").</summary>
        public string IdMso { get; set; }
        public ADXRibbonControls Controls { get; } = new ADXRibbonControls();
    }

    public class ADXRibbonGroup : ADXRibbonComponent {
        public ADXRibbonGroup(IContainer container)
            : base(container) {
        }

        /// <summary>The built-in group the group follows.</summary>
        public string InsertAfterIdMso { get; set; }
        public ADXRibbonControls Controls { get; } = new ADXRibbonControls();
    }

    public class ADXRibbonMenu : ADXRibbonComponent {
        public ADXRibbonMenu(IContainer container)
            : base(container) {
        }

        public ADXRibbonControls Controls { get; } = new ADXRibbonControls();
    }

    public class ADXRibbonButton : ADXRibbonComponent {
        public ADXRibbonButton(IContainer container)
            : base(container) {
        }

        public event ADXRibbonOnAction_EventHandler OnClick;

        /// <summary>Host side: the user clicked the button.</summary>
        public void RaiseOnClick(bool pressed = false) {
            ADXRibbonOnAction_EventHandler handler = OnClick;
            if (handler != null) {
                handler(this, new RibbonControl(), pressed);
            }
        }

        private sealed class RibbonControl : IRibbonControl {
        }
    }

    public class ADXRibbonContextMenu : ADXRibbonComponent {
        public ADXRibbonContextMenu(IContainer container)
            : base(container) {
        }

        /// <summary>The built-in context menus (such as "Outlook.Explorer.ContextMenuMailItem") it extends.</summary>
        public StringCollection ContextMenuNames { get; } = new StringCollection();
        public ADXRibbonControls Controls { get; } = new ADXRibbonControls();
    }
}
