// Stand-in for Add-in Express' Outlook control adapter (AddinExpress.ToolbarControls.ADXOutlookControlAdapter; no
// Office host here), which hosts .NET controls on Outlook command bars: a component of the module's container; the
// host shows an ADXCommandBarAdvancedControl's Control itself.
using System.ComponentModel;

namespace AddinExpress.ToolbarControls {
    public class ADXOutlookControlAdapter : Component {
        public ADXOutlookControlAdapter(IContainer container) {
            container.Add(this);
        }
    }
}
