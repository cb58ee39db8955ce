// Stand-in for Redemption's RDOMail, RDOAttachments and RDOAttachment (the Redemption COM interop, renamed into this
// namespace; no Redemption here): views over the messages of the in-memory mail store. Send submits to the mail
// store's transport.
using System;
using System.IO;
using Stubs.Mail;

namespace PellaLor.Exchange.Platform.Exchange.Client.Redemption {
    public class RDOMail {
        private readonly RDOSession _session;

        internal RDOMail(RDOSession session, StoredMessage message) {
            _session = session;
            Data = message;
        }

        internal StoredMessage Data { get; }

        public string EntryID {
            get { return Data.EntryID; }
        }

        /// <summary>The message's folder (an RDOFolder); null once it was deleted or moved.</summary>
        public object Parent {
            get { return Data.Parent != null ? new RDOFolder(_session, Data.Parent) : null; }
        }

        public string Subject {
            get { return Data.Subject; }
            set { Data.Subject = value; }
        }

        public string Body {
            get { return Data.Body; }
            set { Data.Body = value; }
        }

        /// <summary>1 plain text, 2 HTML, 3 rich text.</summary>
        public int BodyFormat {
            get { return Data.BodyFormat; }
            set { Data.BodyFormat = value; }
        }

        /// <summary>The recipients, separated by ";".</summary>
        public string To {
            get { return string.Join("; ", Data.Recipients); }
            set {
                Data.Recipients.Clear();
                foreach (string address in (value ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)) {
                    if (address.Trim().Length != 0) {
                        Data.Recipients.Add(address.Trim());
                    }
                }
            }
        }

        public bool UnRead {
            get { return Data.UnRead; }
            set { Data.UnRead = value; }
        }

        public bool DeleteAfterSubmit {
            get { return Data.DeleteAfterSubmit; }
            set { Data.DeleteAfterSubmit = value; }
        }

        public RDOAttachments Attachments {
            get { return new RDOAttachments(Data); }
        }

        /// <summary>A MAPI property by tag (int, or "0x..." / proptag URL text); null when the message has none.</summary>
        public object get_Fields(object PropTag) {
            return Data.GetField(PropTag);
        }

        public void Delete(object DeleteFlags = null) {
            Data.Delete();
        }

        /// <summary>Moves the message; the returned one (in the folder) has a new EntryID. A deleted one fails (see StoredMessage.Delete).</summary>
        public RDOMail Move(RDOFolder DestFolder) {
            return new RDOMail(_session, Data.MoveTo(DestFolder.Data));
        }

        public void Send() {
            Data.Send();
        }
    }

    public class RDOAttachments {
        private readonly StoredMessage _message;

        internal RDOAttachments(StoredMessage message) {
            _message = message;
        }

        public int Count {
            get { return _message.Attachments.Count; }
        }

        /// <summary>1-based, or by file name.</summary>
        public RDOAttachment this[object Index] {
            get {
                string name = Index as string;
                if (name != null) {
                    Attachment found = _message.Attachments.Find(attachment => string.Equals(attachment.FileName, name, StringComparison.OrdinalIgnoreCase));
                    return found != null ? new RDOAttachment(found) : null;
                }
                return new RDOAttachment(_message.Attachments[Convert.ToInt32(Index) - 1]);
            }
        }

        /// <summary>Adds an attachment from bytes, or from the file at a path (named after the file).</summary>
        public RDOAttachment Add(object Source, object Type = null, object Position = null, object DisplayName = null) {
            Attachment attachment;
            string path = Source as string;
            if (path != null) {
                attachment = new Attachment(Path.GetFileName(path), File.ReadAllBytes(path));
            } else {
                byte[] data = Source as byte[];
                if (data == null) {
                    throw new ArgumentException("Unsupported attachment source " + Source);
                }
                attachment = new Attachment(DisplayName as string, data);
            }
            _message.Attachments.Add(attachment);
            return new RDOAttachment(attachment);
        }
    }

    public class RDOAttachment {
        private readonly Attachment _attachment;

        internal RDOAttachment(Attachment attachment) {
            _attachment = attachment;
        }

        public string FileName {
            get { return _attachment.FileName; }
            set { _attachment.FileName = value; }
        }

        /// <summary>The content (a byte[]).</summary>
        public object AsArray {
            get { return _attachment.Data; }
        }
    }
}
