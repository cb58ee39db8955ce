/*
 * Event-source contract for a listener on mailbox stores. It raises
 * OnToolbarCommandMessageReceived with the settings version type, the message body, the attachment
 * bytes, and the ID and type of the store involved.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;
using PellaLor.Enterprise.Toolbar.Outlook.Mailbox;
using PellaLor.Enterprise.Toolbar.Outlook.Mailbox.Redemption;
using PellaLor.Exchange.Toolbar.Outlook.Mailbox;

namespace PellaLor.Exchange.Toolbar.Outlook.Mailbox
{
	[System.Runtime.InteropServices.ComVisible(false)]
	internal delegate void ToolbarCommandMessageReceived(ToolbarSettingsVersionTypeEnum settingsVersoinType, string body, byte[] attachmentData, Pair<string, StoreTypeEnum> storeIdAndType);
	
	[System.Runtime.InteropServices.ComVisible(false)]
	internal interface IMailboxEventHandler : IDisposable
	{
		event ToolbarCommandMessageReceived OnToolbarCommandMessageReceived;
		
		/// <summary>
		/// Passes in the delegated stores whose inbox folders the handler should also cover.
		/// </summary>
		void SetDelegatedInboxFolderStores(List<WrappedRDOStore> delegatedInboxFolderStores);
		
		/// <summary>
		/// Returns whether listening started. EndListening stops listening as a separate call from
		/// Dispose, and Enabled is a separate settable switch.
		/// </summary>
		bool BeginListening();
		
		void EndListening();
		
		bool Enabled { get; set; }
	}
}
