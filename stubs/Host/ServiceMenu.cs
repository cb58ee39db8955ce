// Part of the start (stubs/Host), standing in for the administrator of the product's Exchange-side service (no
// service console here): a "Service" menu on the explorer that changes what the service stand-in answers while the
// add-in runs: whether it answers by mail only, and which mailbox addresses it enables or disables.
using System.Windows.Forms;
using Stubs.Mail;

namespace Stubs.Host {
    public static class ServiceMenu {
        /// <summary>A strip with the "Service" menu: "Answer by mail only", and "Enabled: ADDRESS" for each Exchange mailbox.</summary>
        public static ToolStrip Create(ToolbarService service, Profile profile) {
            ToolStripDropDownButton menu = new ToolStripDropDownButton("Service");
            ToolStripMenuItem mailOnly = new ToolStripMenuItem("Answer by mail only") { CheckOnClick = true, Checked = service.MailOnly };
            mailOnly.CheckedChanged += (sender, e) => service.MailOnly = mailOnly.Checked;
            menu.DropDownItems.Add(mailOnly);
            menu.DropDownItems.Add(new ToolStripSeparator());
            foreach (Store store in profile.Stores) {
                if (store.IsExchange && store.OwnerSmtpAddress != null) {
                    string address = store.OwnerSmtpAddress;
                    ToolStripMenuItem enabled = new ToolStripMenuItem("Enabled: " + address) { CheckOnClick = true, Checked = !service.DisabledAddresses.Contains(address) };
                    enabled.CheckedChanged += (sender, e) => service.SetEnabled(address, enabled.Checked);
                    menu.DropDownItems.Add(enabled);
                }
            }
            ToolStrip strip = new ToolStrip();
            strip.Items.Add(menu);
            return strip;
        }
    }
}
