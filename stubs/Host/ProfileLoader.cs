// Part of the start (stubs/Host), standing in for the MAPI profile Outlook opens (no Outlook here): reads a mail profile
// from a plain text file into the stand-in mail store (Stubs.Mail). The format is in the README ("Profile file"): one
// "keyword: value" per line, "#" starts a comment line.
using System;
using System.Collections.Generic;
using System.IO;
using Stubs.Mail;

namespace Stubs.Host {
    public static class ProfileLoader {
        private const int PublicFolderProxyRequired = 0x671F000B;
        private const int AttributeSystem = 0x10F5000B;
        private const int AddressBookEntryId = 0x663B0102;

        public static Profile Load(string path) {
            return Parse(File.ReadAllLines(path));
        }

        /// <summary>Builds the profile; a line it cannot read throws a FormatException naming the line.</summary>
        public static Profile Parse(IList<string> lines) {
            Profile profile = null;
            Store store = null;
            Folder folder = null;
            StoredMessage mail = null;
            List<string> body = new List<string>();
            for (int index = 0; index != lines.Count; index++) {
                string line = lines[index].Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) {
                    continue;
                }
                int colon = line.IndexOf(':');
                if (colon <= 0) {
                    throw new FormatException("Line " + (index + 1) + ": expected \"keyword: value\"");
                }
                string keyword = line.Substring(0, colon).Trim().ToLowerInvariant();
                string value = line.Substring(colon + 1).Trim();
                if (keyword == "profile" && profile == null) {
                    profile = new Profile(value);
                    continue;
                }
                if (profile == null) {
                    profile = new Profile("Outlook");
                }
                if (keyword != "subject" && keyword != "body" && keyword != "unread") {
                    Deliver(folder, ref mail, body);
                }
                switch (keyword) {
                    case "store":
                        store = AddStore(profile, value, index);
                        folder = null;
                        break;
                    case "owner":
                        string name, address;
                        SplitAddress(value, out name, out address);
                        Need(store, index).OwnerName = name;
                        store.OwnerSmtpAddress = address;
                        store.Name = store.Kind == StoreKind.PublicFolders ? store.Name : "Mailbox - " + name;
                        store.ServerDN = "/o=Stubs/ou=Exchange Administrative Group/cn=Recipients/cn=" + name.Replace(" ", string.Empty);
                        profile.AddAddressEntry(name, address);
                        if (store.Kind == StoreKind.PrimaryExchangeMailbox) {
                            profile.AddAccount(AccountKind.Exchange, address, address, store);
                        }
                        break;
                    case "server":
                        Need(store, index).ServerName = value;
                        break;
                    case "cached":
                        Need(store, index).IsCached = Yes(value);
                        break;
                    case "account":
                        string[] parts = value.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                        AccountKind kind;
                        if (parts.Length != 2 || !Enum.TryParse(parts[0], true, out kind)) {
                            throw new FormatException("Line " + (index + 1) + ": expected \"account: pop3|imap|http address\"");
                        }
                        profile.AddAccount(kind, parts[1], parts[1], Need(store, index));
                        break;
                    case "folder":
                        folder = FindOrAddFolder(Need(store, index), value);
                        break;
                    case "mailenabled":
                        AddressBookEntry entry = profile.AddAddressEntry(Need(folder, index).Name, value);
                        folder.SetProperty(PublicFolderProxyRequired, true);
                        folder.SetProperty(AttributeSystem, false);
                        folder.SetProperty(AddressBookEntryId, PropertyTags.FromHex(entry.EntryID));
                        break;
                    case "mail":
                        string senderName, senderAddress;
                        SplitAddress(value, out senderName, out senderAddress);
                        mail = new StoredMessage {
                            MessageClass = Need(folder, index).Store.Kind == StoreKind.PublicFolders ? "IPM.Post" : "IPM.Note",
                            SenderName = senderName,
                            SenderAddress = senderAddress,
                            SenderAddressType = "SMTP",
                            SenderSmtpAddress = senderAddress,
                            // A received mail carries the Message-ID its sender's server gave it.
                            InternetMessageId = "<" + Guid.NewGuid().ToString("N") + "@" + senderAddress.Substring(senderAddress.IndexOf('@') + 1) + ">"
                        };
                        // The mail's only recipient is the store owner, whereas a mail Outlook
                        // receives lists the recipients its headers name, often several.
                        if (!string.IsNullOrEmpty(folder.Store.OwnerSmtpAddress)) {
                            mail.Recipients.Add(folder.Store.OwnerSmtpAddress);
                        }
                        break;
                    case "subject":
                        Need(mail, index).Subject = value;
                        break;
                    case "body":
                        Need(mail, index);
                        body.Add(value);
                        break;
                    case "unread":
                        Need(mail, index).UnRead = Yes(value);
                        break;
                    default:
                        throw new FormatException("Line " + (index + 1) + ": unknown keyword \"" + keyword + "\"");
                }
            }
            Deliver(folder, ref mail, body);
            return profile ?? new Profile("Outlook");
        }

        /// <summary>"exchange", "delegate", "pst [name]" or "public [name]"; the first Exchange mailbox is the default store.</summary>
        private static Store AddStore(Profile profile, string value, int index) {
            string[] parts = value.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string name = parts.Length > 1 ? parts[1] : null;
            switch (parts.Length != 0 ? parts[0].ToLowerInvariant() : string.Empty) {
                case "exchange":
                    return profile.AddStore(StoreKind.PrimaryExchangeMailbox, "Mailbox", profile.DefaultStore == null);
                case "delegate":
                    return profile.AddStore(StoreKind.DelegateExchangeMailbox, "Mailbox");
                case "pst":
                    return profile.AddStore(StoreKind.PstUnicode, name ?? "Personal Folders", profile.DefaultStore == null);
                case "public":
                    return profile.AddStore(StoreKind.PublicFolders, name ?? "Public Folders");
                default:
                    throw new FormatException("Line " + (index + 1) + ": expected \"store: exchange|delegate|pst [name]|public [name]\"");
            }
        }

        /// <summary>A path of folder names below the store's top folder ("Inbox", "Inbox/Projects"); missing ones are added.</summary>
        private static Folder FindOrAddFolder(Store store, string path) {
            // The top folder and the folders below it are no system folders (PR_ATTR_SYSTEM false).
            Folder folder = store.IpmRootFolder;
            folder.SetProperty(AttributeSystem, false);
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) {
                folder = folder.FindFolder(name.Trim()) ?? folder.AddFolder(name.Trim());
                folder.SetProperty(AttributeSystem, false);
            }
            return folder;
        }

        private static void Deliver(Folder folder, ref StoredMessage mail, List<string> body) {
            if (mail != null) {
                mail.Body = string.Join("\r\n", body);
                folder.Add(mail);
            }
            mail = null;
            body.Clear();
        }

        /// <summary>"Name &lt;address&gt;" or a bare address (then the address is the name too).</summary>
        private static void SplitAddress(string value, out string name, out string address) {
            int open = value.IndexOf('<');
            int close = value.LastIndexOf('>');
            if (open >= 0 && close > open) {
                address = value.Substring(open + 1, close - open - 1).Trim();
                name = value.Substring(0, open).Trim().Trim('"');
            } else {
                address = value;
                name = string.Empty;
            }
            if (name.Length == 0) {
                name = address;
            }
        }

        private static bool Yes(string value) {
            return value.Equals("yes", StringComparison.OrdinalIgnoreCase) || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1";
        }

        private static T Need<T>(T item, int index) where T : class {
            if (item == null) {
                throw new FormatException("Line " + (index + 1) + ": needs a " + typeof(T).Name.Replace("StoredMessage", "mail").ToLowerInvariant() + " line before it");
            }
            return item;
        }
    }
}
