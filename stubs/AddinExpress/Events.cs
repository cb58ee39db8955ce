// Stand-in for Add-in Express' event types, enums and Outlook application events (AddinExpress.MSO; no Office host
// here): the delegates, event arguments and enums the add-in uses, and ADXOutlookAppEvents, whose folder-switch
// event the host raises when the explorer changes folder.
using System;
using System.ComponentModel;

namespace AddinExpress.MSO {
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);

    public delegate void ADXSendMessage_EventHandler(object sender, ADXSendMessageEventArgs e);

    public delegate void ADXRibbonBeforeCreate_EventHandler(object sender, string ribbonId);

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    public delegate void ADXClick_EventHandler(object sender);

    public delegate void ADXOlExplorerBeforeFolderSwitch_EventHandler(object sender, ADXOlExplorerBeforeFolderSwitchEventArgs e);

    public class ADXSendMessageEventArgs : EventArgs {
        public ADXSendMessageEventArgs(int message) {
            Message = message;
        }

        public int Message { get; }
    }

    public class ADXOlExplorerBeforeFolderSwitchEventArgs : EventArgs {
        public ADXOlExplorerBeforeFolderSwitchEventArgs(object newFolder) {
            NewFolder = newFolder;
        }

        /// <summary>The folder being switched to (an Outlook.MAPIFolder).</summary>
        public object NewFolder { get; }
    }

    /// <summary>The ribbon control an action comes from.</summary>
    public interface IRibbonControl {
    }

    [Flags]
    public enum ADXRibbons {
        msrOutlookExplorer = 1,
        msrOutlookMailRead = 2,
        msrOutlookPostRead = 4
    }

    public enum ADXMsoButtonStyle {
        adxMsoButtonIconAndCaption = 3
    }

    [Flags]
    public enum ADXOfficeHostApp {
        ohaOutlook = 1
    }

    [Flags]
    public enum ADXOlExplorerItemTypes {
        olMail = 1,
        olPost = 2
    }

    public class ADXOutlookAppEvents : Component {
        public ADXOutlookAppEvents(IContainer container) {
            container.Add(this);
        }

        public event ADXOlExplorerBeforeFolderSwitch_EventHandler ExplorerBeforeFolderSwitch;

        /// <summary>Host side: the explorer is about to show the folder (an Outlook.MAPIFolder).</summary>
        public void RaiseExplorerBeforeFolderSwitch(object newFolder) {
            ADXOlExplorerBeforeFolderSwitch_EventHandler handler = ExplorerBeforeFolderSwitch;
            if (handler != null) {
                handler(this, new ADXOlExplorerBeforeFolderSwitchEventArgs(newFolder));
            }
        }
    }
}
