// Stand-in for a MAPI message (no MAPI here): a message of the in-memory mail store with sender, recipients, subject,
// plain body and body format, internet message id, search key, unread flag and attachments. Moving it gives it a new
// EntryID, as a move between Exchange folders does.
using System;
using System.Collections.Generic;

namespace Stubs.Mail {
    public sealed class StoredMessage : MapiObject {
        /// <summary>A new message; it gets its EntryID when added to a folder.</summary>
        public StoredMessage() {
            MessageClass = "IPM.Note";
            BodyFormat = 1;
            SearchKey = Guid.NewGuid().ToByteArray();
            Date = DateTime.Now;
            Recipients = new List<string>();
            Attachments = new List<Attachment>();
        }

        /// <summary>Null until the message lies in a folder.</summary>
        public string EntryID { get; internal set; }
        /// <summary>Null once deleted.</summary>
        public Folder Parent { get; internal set; }

        public Store Store {
            get { Folder parent = Parent; return parent != null ? parent.Store : null; }
        }

        /// <summary>"IPM.Note" for a mail, "IPM.Post" for a post.</summary>
        public string MessageClass { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>1 plain text, 2 HTML, 3 rich text.</summary>
        public int BodyFormat { get; set; }
        public string SenderName { get; set; }
        /// <summary>The sender's address in the form of SenderAddressType.</summary>
        public string SenderAddress { get; set; }
        /// <summary>"SMTP" or "EX".</summary>
        public string SenderAddressType { get; set; }
        public string SenderSmtpAddress { get; set; }
        /// <summary>Recipient addresses (the To line).</summary>
        public List<string> Recipients { get; }
        public string InternetMessageId { get; set; }
        public byte[] SearchKey { get; set; }
        public bool UnRead { get; set; }
        public bool DeleteAfterSubmit { get; set; }
        /// <summary>Received or sent time.</summary>
        public DateTime Date { get; set; }
        public List<Attachment> Attachments { get; }

        public bool IsPost {
            get { return MessageClass != null && MessageClass.StartsWith("IPM.Post", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>Submits the message; the transport takes it (see Profile.Submit).</summary>
        public void Send() {
            Store store = Store;
            if (store == null) {
                throw MapiErrors.Error(MapiErrors.NotFound, "The message is not saved in a folder");
            }
            store.Profile.Submit(this);
        }

        /// <summary>Moves the message into the folder: the copy there has a new EntryID and this one is gone.</summary>
        public StoredMessage MoveTo(Folder target) {
            StoredMessage moved = new StoredMessage {
                MessageClass = MessageClass,
                Subject = Subject,
                Body = Body,
                BodyFormat = BodyFormat,
                SenderName = SenderName,
                SenderAddress = SenderAddress,
                SenderAddressType = SenderAddressType,
                SenderSmtpAddress = SenderSmtpAddress,
                InternetMessageId = InternetMessageId,
                SearchKey = SearchKey,
                UnRead = UnRead,
                DeleteAfterSubmit = DeleteAfterSubmit,
                Date = Date
            };
            moved.Recipients.AddRange(Recipients);
            foreach (Attachment attachment in Attachments) {
                moved.Attachments.Add(new Attachment(attachment.FileName, attachment.Data));
            }
            CopyPropertiesTo(moved);
            lock (target.Store.Profile.SyncRoot) {
                Delete();
                target.Place(moved);
            }
            return moved;
        }

        /// <summary>Removes the message from its folder (its EntryID no longer finds it).</summary>
        public void Delete() {
            Folder parent = Parent;
            if (parent == null) {
                throw MapiErrors.Error(MapiErrors.NotFound, "The message was deleted");
            }
            parent.Remove(this);
        }

        protected override object GetModelledProperty(int propertyId) {
            switch (propertyId) {
                case PropertyTags.PidSubject:
                    return Subject;
                case PropertyTags.PidBody:
                    return Body;
                case PropertyTags.PidMessageClass:
                    return MessageClass;
                case PropertyTags.PidSenderName:
                    return SenderName;
                case PropertyTags.PidSenderAddressType:
                    return SenderAddressType;
                case PropertyTags.PidSenderEmailAddress:
                    return SenderAddress;
                case PropertyTags.PidSenderSmtpAddress:
                    return SenderSmtpAddress;
                case PropertyTags.PidInternetMessageId:
                    return InternetMessageId;
                case PropertyTags.PidSearchKey:
                    return SearchKey;
                default:
                    return null;
            }
        }
    }

    public sealed class Attachment {
        public Attachment(string fileName, byte[] data) {
            FileName = fileName;
            Data = data;
        }

        public string FileName { get; set; }
        public byte[] Data { get; set; }
    }
}
