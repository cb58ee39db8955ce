// Stand-in for the RFC 822 export of a message that Redemption's SaveAs(path, olRFC822) does (no MAPI here): writes a
// message of the in-memory mail store as a MIME file (.eml), with its attachments.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Stubs.Mail {
    /// <summary>
    /// Builds the message as one MIME text and writes it to the path as UTF-8 without a byte order
    /// mark: headers from sender, recipients, subject, date and message id, then the base64 body
    /// alone, or, with attachments, a multipart/mixed with the body first and each attachment in
    /// base64 under a random boundary.
    /// </summary>
    public static class Rfc822 {
        public static void Save(StoredMessage message, string path) {
            StringBuilder text = new StringBuilder();
            text.Append("From: ").Append(Address(message.SenderName, message.SenderSmtpAddress ?? message.SenderAddress)).Append("\r\n");
            text.Append("To: ").Append(string.Join(", ", message.Recipients)).Append("\r\n");
            text.Append("Subject: ").Append(EncodeWord(message.Subject ?? string.Empty)).Append("\r\n");
            text.Append("Date: ").Append(message.Date.ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture))
                .Append(message.Date.ToString("zzz", CultureInfo.InvariantCulture).Replace(":", string.Empty)).Append("\r\n");
            if (!string.IsNullOrEmpty(message.InternetMessageId)) {
                text.Append("Message-ID: ").Append(message.InternetMessageId).Append("\r\n");
            }
            text.Append("MIME-Version: 1.0\r\n");
            if (message.Attachments.Count == 0) {
                AppendBody(text, message);
            } else {
                string boundary = "----=_Part_" + Guid.NewGuid().ToString("N");
                text.Append("Content-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n");
                text.Append("--").Append(boundary).Append("\r\n");
                AppendBody(text, message);
                foreach (Attachment attachment in message.Attachments) {
                    text.Append("\r\n--").Append(boundary).Append("\r\n");
                    text.Append("Content-Type: application/octet-stream; name=\"").Append(attachment.FileName).Append("\"\r\n");
                    text.Append("Content-Transfer-Encoding: base64\r\n");
                    text.Append("Content-Disposition: attachment; filename=\"").Append(attachment.FileName).Append("\"\r\n\r\n");
                    text.Append(Convert.ToBase64String(attachment.Data ?? new byte[0], Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
                }
                text.Append("\r\n--").Append(boundary).Append("--\r\n");
            }
            File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
        }

        private static void AppendBody(StringBuilder text, StoredMessage message) {
            text.Append("Content-Type: ").Append(message.BodyFormat == 2 ? "text/html" : "text/plain").Append("; charset=\"utf-8\"\r\n");
            text.Append("Content-Transfer-Encoding: base64\r\n\r\n");
            text.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(message.Body ?? string.Empty), Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
        }

        private static string Address(string name, string address) {
            return string.IsNullOrEmpty(name) ? "<" + address + ">" : "\"" + EncodeWord(name) + "\" <" + address + ">";
        }

        /// <summary>Non-ASCII header text as an RFC 2047 encoded word.</summary>
        private static string EncodeWord(string value) {
            foreach (char c in value) {
                if (c > 126) {
                    return "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(value)) + "?=";
                }
            }
            return value;
        }
    }
}
