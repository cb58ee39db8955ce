/*
 * Builds and recognizes the configuration messages that pass between the toolbar client and the
 * server, over three transports: a text mail body wrapped in a fixed template, a binary
 * attachment, and a URL-encoded web proxy request. The FormatConfigurationForTransfer methods pack
 * outgoing commands, and the CreateToolbarFilterConfigurationChangedMail methods wrap them. The
 * IsToolbarConfiguration checks later match the subject and body text those methods write.
 * Incoming attachment or proxy bytes go through ParseConfigurationMailToolbar_WithAttachment,
 * which splits them into records and hands each one to ParseConfigurationMailToolbarInternal to
 * rebuild a ParsedToolbarCommand. The parsers read back the same binary layouts written here, so
 * both sides must change together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook;


namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4
{
    [ComVisible(false)]
    public static class UserOutlookToolbarConfigurationMailHandler
    {
        /// <summary>
        /// Marker that closes a template body. It begins with a line break, so the body checks
        /// match it only when a CRLF comes right before it.
        /// </summary>
        private const string TOOLBAR_TO_SERVER_BODY_ID_TAG = "\r\n[SF221108]";

        /// <summary>
        /// Length of the template text before the base64 block, which is the offset where
        /// ParseConfigurationMailToolbar_WithBody starts reading data.
        /// </summary>
        private static readonly int TOOLBAR_TO_SERVER_BODY_TEMPLATE_TOP_LENGTH =
                ("This e-mail is a system generated e-mail that contains configuration settings for the SEM Toolbar.\r\n" +
                "\r\n" +
                "You should normally not see this e-mail as it should automatically be deleted by the system after being processed. If this e-mail continues to appear without being deleted please contact your system administrator which can either fix the problem or disable the SEM Toolbar.\r\n" +
                "\r\n" +
                "----- BEGIN DATA -----\r\n")
                .Length;
        /// <summary>
        /// Length of the whole template with the literal "{0}" still in place and the tag appended.
        /// It is the minimum body length the body checks accept.
        /// </summary>
        private static readonly int TOOLBAR_TO_SERVER_BODY_TEMPLATE_LENGTH =
                ("This e-mail is a system generated e-mail that contains configuration settings for the SEM Toolbar.\r\n" +
                "\r\n" +
                "You should normally not see this e-mail as it should automatically be deleted by the system after being processed. If this e-mail continues to appear without being deleted please contact your system administrator which can either fix the problem or disable the SEM Toolbar.\r\n" +
                "\r\n" +
                "----- BEGIN DATA -----\r\n" +
                "{0}\r\n" +
                "----- END DATA -----\r\n" +
                TOOLBAR_TO_SERVER_BODY_ID_TAG)
                .Length;
        private static readonly int TOOLBAR_TO_SERVER_BODY_ID_TAG_LENGTH =
                TOOLBAR_TO_SERVER_BODY_ID_TAG
                .Length;
        /// <summary>
        /// Each read encodes the text again, so every caller gets its own byte array.
        /// </summary>
        public static byte[] WebProxyNoDataAvailable
        {
            get
            {
                return Encoding.UTF8.GetBytes("NO RETURN VALUE");
            }
        }

        public static string FormatWebProxyUrl(string scheme, string address, int port)
        {
            return FormatWebProxyUrl(scheme + "://" + address, port);
        }

        public static string FormatWebProxyUrl(string address, int port)
        {
            return address + ":" + port + "/Toolbar.axd";
        }

        /// <summary>
        /// Only the scheme, host and port of the Uri are used; its path and query are dropped in
        /// favour of the fixed handler path.
        /// </summary>
        public static string FormatWebProxyUrl(Uri uri)
        {
            return FormatWebProxyUrl(uri.Scheme, uri.Host, uri.Port);
        }

        /// <summary>
        /// Body transport: the subject set here is the one IsToolbarConfigurationSubject looks for.
        /// The body is passed through unchanged, so it must already be a full template body, such
        /// as FormatConfigurationForTransfer_WithBody returns, for the body checks to accept it.
        /// </summary>
        public static void CreateToolbarFilterConfigurationChangedMail_WithBody(string configurationTransferBody, out string subject, out string body)
        {
            subject = "SEM Toolbar configuration e-mail";
            body = configurationTransferBody;
        }

        /// <summary>
        /// Attachment transport: IsToolbarConfigurationMail_WithAttachment matches this shorter
        /// subject and this fixed body, so editing either text stops the receiving side from
        /// recognizing the mail.
        /// </summary>
        public static void CreateToolbarFilterConfigurationChangedMail_WithAttachment(byte[] configurationTransferData, out string subject, out string body, out byte[] attachmentData)
        {
            subject = "SEM Toolbar configuration";
            body = "This e-mail is a system generated e-mail that contains configuration settings for the SEM Toolbar.\r\n" +
                   "\r\n" +
                   "You should normally not see this e-mail as it should automatically be deleted by the system after being processed. If this e-mail continues to appear without being deleted please contact your system administrator which can either fix the problem or disable the SEM Toolbar.\r\n" +
                   "\r\n" +
                   "\r\n" +
                   "[SF221108]";

            attachmentData = configurationTransferData;
            Obfuscator.Obfuscate(attachmentData);
        }

        public static void CreateToolbarFilterConfigurationChangedMail_WithBodyAndAttachment(string configurationTransferBody, byte[] configurationTransferAttachment, out string subject, out string body, out byte[] attachmentData)
        {
            subject = "SEM Toolbar configuration e-mail";
            body = configurationTransferBody;

            attachmentData = configurationTransferAttachment;
            Obfuscator.Obfuscate(attachmentData);
        }

        public static void CreateToolbarFilterConfigurationChangedMail_ViaWebProxy(byte[] configurationTransferBody, out byte[] attachmentData)
        {
            attachmentData = configurationTransferBody;
            Obfuscator.Obfuscate(attachmentData);
        }

        public static void CreateToolbarFilterConfigurationChangedMail_ViaWebProxy(string smtpAddress, byte[] configurationTransferData, out byte[] data)
        {
            // Builds a form-style payload such as type=2&smtp=user%40host&data=..., URL-encoding
            // each value so characters like '@', '+', '/' and '=' survive.
            StringBuilder sb = new StringBuilder(2048);
            sb.AppendFormat("type={0}", 2);
            sb.Append('&');
            sb.AppendFormat("smtp={0}", HttpUtility.UrlEncode(smtpAddress));
            sb.Append('&');
            // The binary data is first turned into base64 text so it can travel as a form value.
            sb.AppendFormat("data={0}", HttpUtility.UrlEncode(Convert.ToBase64String(configurationTransferData)));

            data = Encoding.UTF8.GetBytes(sb.ToString());
        }

        /// <summary>
        /// Exact, case-sensitive match of the body-transport subject; a null subject throws.
        /// </summary>
        public static bool IsToolbarConfigurationSubject(string subject)
        {
            return subject.Equals("SEM Toolbar configuration e-mail");
        }

        /// <summary>
        /// Same check for the attachment-transport subject, which differs from the body one so the
        /// two transports can be told apart.
        /// </summary>
        public static bool IsToolbarConfigurationSubject_WithAttachment(string subject)
        {
            return subject.Equals("SEM Toolbar configuration");
        }

        [Obsolete("This method is obsolete; Use IsToolbarConfigurationMail_WithAttachment() instead")]
        public static bool IsToolbarConfigurationBody(string body)
        {
            // A null body is never a configuration body.
            if (body != null)
            {
                int bodyLength = body.Length;

                // skip end of lines at the end of the e-mail's body
                for (; bodyLength > 2; bodyLength -= 2)
                {
                    // For example, a body ending in the tag followed by two CRLF pairs loses four
                    // characters, so the tag lines up with the end. The loop stops at the first
                    // pair that is not two markers, or when only two characters remain.
                    if (!MailStrategy.IsEndOfLineMarker(body[bodyLength - 1])
                     || !MailStrategy.IsEndOfLineMarker(body[bodyLength - 2]))
                    {
                        break;
                    }
                }

                // Bodies shorter than the full template cannot hold both data and tag, so they
                // fail without scanning.
                if (bodyLength >= TOOLBAR_TO_SERVER_BODY_TEMPLATE_LENGTH)
                {
                    int ti = 0;
                    // Compares the last tag-length characters of the trimmed body with the tag,
                    // one character at a time.
                    for (int bi = bodyLength - TOOLBAR_TO_SERVER_BODY_ID_TAG_LENGTH; bi != bodyLength; bi++)
                    {
                        if (body[bi] != TOOLBAR_TO_SERVER_BODY_ID_TAG[ti])
                        {
                            return false;
                        }
                        ti++;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks for the complete fixed body that
        /// CreateToolbarFilterConfigurationChangedMail_WithAttachment writes, anywhere in the text,
        /// so extra text before or after it does not prevent a match.
        /// </summary>
        public static bool IsToolbarConfigurationBody_WithAttachment(string body)
        {
            return body != null && body.IndexOf("This e-mail is a system generated e-mail that contains configuration settings for the SEM Toolbar.\r\n" +
                                                "\r\n" +
                                                "You should normally not see this e-mail as it should automatically be deleted by the system after being processed. If this e-mail continues to appear without being deleted please contact your system administrator which can either fix the problem or disable the SEM Toolbar.\r\n" +
                                                "\r\n" +
                                                "\r\n" +
                                                "[SF221108]", StringComparison.InvariantCulture) != -1;
        }

        /// <summary>
        /// Both subject and body must match. The subject is checked first, so a wrong subject skips
        /// the body scan.
        /// </summary>
        public static bool IsToolbarConfigurationMail_WithBody(string subject, string body)
        {
            return IsToolbarConfigurationSubject(subject) && IsToolbarConfigurationBody(body);
        }

        public static bool IsToolbarConfigurationMail_WithAttachment(string subject, string body)
        {
            return IsToolbarConfigurationSubject_WithAttachment(subject) && IsToolbarConfigurationBody_WithAttachment(body);
        }

        /// <summary>
        /// Packs direction, command type, client type and sender version into an 11-byte header
        /// followed by the UTF-8 data. The result is placed as base64 between the BEGIN DATA and
        /// END DATA lines of the template.
        /// </summary>
        [Obsolete("This method is obsolete; Use FormatConfigurationForTransfer_WithAttachment() instead")]
        public static string FormatConfigurationForTransfer_WithBody(ToolbarCommandDirectionEnum direction, ToolbarCommandTypeEnum toolbarCommandType, ToolbarClientTypeEnum clientType, long senderVersion, string data)
        {
            byte directionByte = (byte)direction;
            byte toolbarCommandTypeByte = (byte)toolbarCommandType;
            byte clientTypeByte = (byte)clientType;

            byte[] senderVersionBytes = BitConverter.GetBytes(senderVersion);
            byte[] dataBytes = data != null && data.Length > 0 
                                                ? Encoding.UTF8.GetBytes(data) 
                                                : null;
            int dataLength = dataBytes != null ? dataBytes.Length : 0;

            // Layout: byte 0 is the direction, byte 1 the command type, byte 2 the client type,
            // bytes 3-10 the sender version in BitConverter's machine byte order, and then the
            // data. Null or empty data gives an 11-byte buffer.
            byte[] buffer = new byte[3 + 8 + dataLength];

            buffer[0] = directionByte;
            buffer[1] = toolbarCommandTypeByte;
            buffer[2] = clientTypeByte;
            Buffer.BlockCopy(senderVersionBytes, 0, buffer, 3, 8);

            if (dataLength != 0)
            {
                Buffer.BlockCopy(dataBytes, 0, buffer, 3 + 8, dataLength);
            }

            // InsertLineBreaks wraps the base64 text every 76 characters, so the data block spans
            // several lines in the body.
            string bodyData = Convert.ToBase64String(buffer, Base64FormattingOptions.InsertLineBreaks);

            return "This e-mail is a system generated e-mail that contains configuration settings for the SEM Toolbar.\r\n" +
                   "\r\n" +
                   "You should normally not see this e-mail as it should automatically be deleted by the system after being processed. If this e-mail continues to appear without being deleted please contact your system administrator which can either fix the problem or disable the SEM Toolbar.\r\n" +
                   "\r\n" +
                   "----- BEGIN DATA -----\r\n" +
                   bodyData + "\r\n" +
                   "----- END DATA -----\r\n" +
                   TOOLBAR_TO_SERVER_BODY_ID_TAG;
        }

        public static byte[] FormatConfigurationForTransfer_ViaWebProxy(ToolbarCommandDirectionEnum direction, ToolbarCommandTypeEnum toolbarCommandType, ToolbarClientTypeEnum clientType, long senderVersion, List<string> smtpAddresses, List<string> dataList)
        {
            return FormatConfigurationForTransfer_WithAttachment(direction, toolbarCommandType, clientType, senderVersion, smtpAddresses, dataList);
        }

        /// <summary>
        /// Each string in dataList becomes its own record with the same header values. The records
        /// are followed by one trailer holding the record count and the addresses.
        /// </summary>
        public static byte[] FormatConfigurationForTransfer_WithAttachment(ToolbarCommandDirectionEnum direction, ToolbarCommandTypeEnum toolbarCommandType, ToolbarClientTypeEnum clientType, long senderVersion, List<string> smtpAddresses, List<string> dataList)
        {
            int number = dataList.Count;

            List<byte[]> transferDataList = new List<byte[]>(number);
            foreach (string data in dataList)
            {
                byte[] transferData = FormatConfigurationForTransfer_WithAttachment(direction, toolbarCommandType, clientType, senderVersion, data);
                transferDataList.Add(transferData);
            }

            return FormatConfigurationForTransfer_WithAttachment(smtpAddresses, transferDataList);
        }

        /// <summary>
        /// Concatenates the records in list order and appends the trailer. For records of 17 and 20
        /// bytes, the records fill bytes 0-36 and the trailer starts at byte 37.
        /// </summary>
        public static byte[] FormatConfigurationForTransfer_WithAttachment(List<string> smtpAddresses, List<byte[]> transferDataList)
        {
            int transferDataCount = transferDataList.Count;

            byte[] magicBuffer = GetMagicBuffer(smtpAddresses, transferDataCount);
            int magicBufferLength = magicBuffer.Length;

            int totalLength = magicBufferLength;
            foreach (byte[] transferData in transferDataList)
            {
                totalLength += transferData.Length;
            }

            int offset = 0;

            byte[] buffer = new byte[totalLength];

            for (int i = 0; i != transferDataCount; i++)
            {
                byte[] transferData = transferDataList[i];
                int transferDataLength = transferData.Length;

                Buffer.BlockCopy(transferData, 0, buffer, offset, transferDataLength);
                offset += transferDataLength;
            }

            // The trailer goes last because the parser finds it by reading backward from the end
            // of the array.
            Buffer.BlockCopy(magicBuffer, 0, buffer, offset, magicBufferLength);

            return buffer;
        }

        /// <summary>
        /// Trailer layout: a 4-byte record count, a 4-byte address length, the comma-joined UTF-8
        /// addresses, a 4-byte trailer length, then the marker text. For addresses "a@b" and "c@d"
        /// the joined text is 7 bytes, so the trailer is 8 + 7 + 4 + marker length bytes.
        /// </summary>
        private static byte[] GetMagicBuffer(List<string> smtpAddresses, int numberOfTransferData)
        {
            byte[] numberOfTransferDataBytes = BitConverter.GetBytes(numberOfTransferData);

            string smtpAddressesString = String.Join(",", smtpAddresses.ToArray());
            // An empty list, or one whose items join to an empty string, stores no address bytes
            // and a length of zero.
            byte[] smtpAddressesBytes = !String.IsNullOrEmpty(smtpAddressesString)
                                            ? Encoding.UTF8.GetBytes(smtpAddressesString)
                                            : null;
            int smtpAddressesLength = smtpAddressesBytes != null ? smtpAddressesBytes.Length : 0;

            byte[] magicBytes = Encoding.UTF8.GetBytes("49D97AF9-B3BF-4E6B-91E1-F3A2037A930E");
            int magicLength = magicBytes.Length;

            byte[] magicBuffer = new byte[8 + smtpAddressesLength + 4 + magicLength];

            int totalLength = magicBuffer.Length;
            byte[] magicTotalLengthBytes = BitConverter.GetBytes(totalLength);

            byte[] magicSmtpAddressesLengthBytes = BitConverter.GetBytes(smtpAddressesLength);

            Buffer.BlockCopy(numberOfTransferDataBytes, 0, magicBuffer, 0, 4);
            Buffer.BlockCopy(magicSmtpAddressesLengthBytes, 0, magicBuffer, 4, 4);
            if (smtpAddressesLength != 0)
            {
                Buffer.BlockCopy(smtpAddressesBytes, 0, magicBuffer, 8, smtpAddressesLength);
            }
            // The trailer's own total length sits just before the marker, so
            // GetMagicCommunicationData can step back from the end to the trailer start.
            Buffer.BlockCopy(magicTotalLengthBytes, 0, magicBuffer, 8 + smtpAddressesLength, 4);
            Buffer.BlockCopy(magicBytes, 0, magicBuffer, 8 + smtpAddressesLength + 4, magicLength);
            return magicBuffer;
        }

        //<DataLength>4_Bytes<DataLength> + <ExchangeDirection>1_Byte<ExchangeDirection> + <ToolbarCommandType>1_Byte<ToolbarCommandType> + <Clients>1_Byte<Clients> + <SenderVersion>8_Bytes<SenderVersion> + <Data>x_Bytes<Data>
        public static byte[] FormatConfigurationForTransfer_WithAttachment(ToolbarCommandDirectionEnum direction, ToolbarCommandTypeEnum toolbarCommandType, ToolbarClientTypeEnum clientType, long senderVersion, string data)
        {
            byte directionByte = (byte)direction;
            byte toolbarCommandTypeByte = (byte)toolbarCommandType;
            byte clientTypeByte = (byte)clientType;

            byte[] senderVersionBytes = BitConverter.GetBytes(senderVersion);
            byte[] dataBytes = data != null && data.Length > 0
                                                ? Encoding.UTF8.GetBytes(data)
                                                : null;
            int dataLength = dataBytes != null ? dataBytes.Length : 0;

            byte[] dataLengthBytes = BitConverter.GetBytes(dataLength);
            // 15 is the fixed part from the comment above (4 + 1 + 1 + 1 + 8). Data "ab" gives a
            // 17-byte record whose length field holds 2, and null or empty data gives 15 bytes
            // with length 0.
            byte[] buffer = new byte[15 + dataLength];

            Buffer.BlockCopy(dataLengthBytes, 0, buffer, 0, 4);
            buffer[4] = directionByte;
            buffer[5] = toolbarCommandTypeByte;
            buffer[6] = clientTypeByte;
            Buffer.BlockCopy(senderVersionBytes, 0, buffer, 7, 8);

            if (dataLength != 0)
            {
                Buffer.BlockCopy(dataBytes, 0, buffer, 15, dataLength);
            }

            return buffer;
        }

        [Obsolete("This method is obsolete; Use FormatConfigurationForTransfer_WithAttachment() instead")]
        public static void FormatConfigurationForTransfer_WithBodyAndAttachment(ToolbarCommandDirectionEnum direction, ToolbarCommandTypeEnum toolbarCommandType, ToolbarClientTypeEnum clientType, long senderVersion, string data, out string body, out byte[] attachmentData)
        {
            // Produces both forms of one command, each from its own packer. The body uses the
            // 11-byte-header layout and the attachment the 15-byte-header record, so the two are
            // not byte-for-byte alike.
            body = FormatConfigurationForTransfer_WithBody(direction, toolbarCommandType, clientType, senderVersion, data);
            attachmentData = FormatConfigurationForTransfer_WithAttachment(direction, toolbarCommandType, clientType, senderVersion, data);
        }

        [Obsolete("This method is obsolete; Use ParseConfigurationMailToolbar_WithAttachment() instead")]
        public static bool ParseConfigurationMailToolbar_WithBody(string body, out ParsedToolbarCommand parsedData)
        {
            parsedData = null;

            // The body must be at least as long as the template; a null body throws here.
            if (body.Length >= TOOLBAR_TO_SERVER_BODY_TEMPLATE_LENGTH)
            {
                // Finds where the base64 block ends by searching, from the data start, for the END
                // DATA line followed by the tag. A body without it fails.
                int expectedEndOffset = body.IndexOf("\r\n----- END DATA -----\r\n" + TOOLBAR_TO_SERVER_BODY_ID_TAG, TOOLBAR_TO_SERVER_BODY_TEMPLATE_TOP_LENGTH, StringComparison.InvariantCulture);
                if (expectedEndOffset != -1)
                {
                    // Everything between the template top and the END DATA line is the base64
                    // block, including the line breaks InsertLineBreaks added, which
                    // Convert.FromBase64String skips as whitespace.
                    string base64Data = body.Substring(TOOLBAR_TO_SERVER_BODY_TEMPLATE_TOP_LENGTH, expectedEndOffset - TOOLBAR_TO_SERVER_BODY_TEMPLATE_TOP_LENGTH);

                    byte[] attachmentData = Convert.FromBase64String(base64Data);

                    // This format has no length field, so the data length is the decoded size
                    // minus its 11-byte header.
                    return ParseConfigurationMailToolbarInternal(attachmentData, 0, attachmentData.Length - 11, out parsedData);
                }
            }

            return false;
        }

        /// <summary>
        /// Reads an 11-byte header at offset: direction, command type, client type and an 8-byte
        /// sender version. Then it reads length bytes of UTF-8 data made of lines of the form
        /// GUID::key=value. On success parsedData holds the settings grouped by GUID; on failure
        /// parsedData is null and false is returned.
        /// </summary>
        private static bool ParseConfigurationMailToolbarInternal(byte[] attachmentData, int offset, int length, out ParsedToolbarCommand parsedData)
        {
            // The header plus length data bytes must fit. For example, offset 4 and length 5 need
            // at least 4 + 11 + 5 = 20 bytes; with exactly 20 bytes the last test is 5 <= 20 - 11
            // - 4.
            if (offset >= 0 && length >= 0
             && offset <= attachmentData.Length - 11
             && length <= attachmentData.Length - 11 - offset)
            {
                ToolbarCommandDirectionEnum direction = (ToolbarCommandDirectionEnum)attachmentData[0 + offset];
                ToolbarCommandTypeEnum toolbarCommandType = (ToolbarCommandTypeEnum)attachmentData[1 + offset];
                ToolbarClientTypeEnum clientType = (ToolbarClientTypeEnum)attachmentData[2 + offset];
                long senderVersion = BitConverter.ToInt64(attachmentData, 3 + offset);

                string data = (length - 11) > 0 ? Encoding.UTF8.GetString(attachmentData, 11 + offset, length) : String.Empty;

                // A sender version of Int64.MaxValue is rejected like malformed input.
                if (senderVersion < Int64.MaxValue)
                {
                    parsedData = new ParsedToolbarCommand();
                    parsedData.Direction = direction;
                    parsedData.ToolbarCommandType = toolbarCommandType;
                    parsedData.ClientType = clientType;

                    // A DisableToolbar command carries no settings, so its data is not read and it
                    // succeeds at once.
                    if (toolbarCommandType != ToolbarCommandTypeEnum.DisableToolbar)
                    {
                        // Empty lines are dropped. A line without "::", with nothing before it, or
                        // whose text before it Guid cannot parse is skipped without failing the
                        // whole command.
                        foreach (string filterKeyValue in data.Split(
                            new[] { "\r\n" },
                            StringSplitOptions.RemoveEmptyEntries))
                        {
                            int filterKeyValueSeparatorIndex = filterKeyValue.IndexOf("::", StringComparison.InvariantCulture);
                            if (filterKeyValueSeparatorIndex != -1)
                            {
                                string filterClsidString = filterKeyValue.Substring(0, filterKeyValueSeparatorIndex);
                                if (!String.IsNullOrEmpty(filterClsidString))
                                {
                                    Guid filterClsid = Guid.Empty;
                                    try
                                    {
                                        filterClsid = new Guid(filterClsidString);
                                    }
                                    catch (FormatException)
                                    {
                                        continue;
                                    }

                                    // The dictionary for this GUID is read with GetFilterSettings,
                                    // updated below and passed back through SetFilterSettings, so
                                    // each line's pair is stored under its GUID.
                                    Dictionary<string, string> filterSettings = parsedData.GetFilterSettings(filterClsid);

                                    // Moves past the two-character separator so the key starts
                                    // right after "::".
                                    filterKeyValueSeparatorIndex += 2;

                                    // Only the first '=' after the separator splits key from
                                    // value, so in "GUID::k=a=b" the key is "k" and the value is
                                    // "a=b". A line with no '=' or with an empty key adds nothing.
                                    int keyValueSeparatorIndex = filterKeyValue.IndexOf('=', filterKeyValueSeparatorIndex);
                                    if (keyValueSeparatorIndex != -1)
                                    {
                                        string filterKey = filterKeyValue.Substring(filterKeyValueSeparatorIndex, keyValueSeparatorIndex - filterKeyValueSeparatorIndex);
                                        string filterValue = filterKeyValue.Substring(keyValueSeparatorIndex + 1);

                                        if (!String.IsNullOrEmpty(filterKey))
                                        {
                                            // A repeated key overwrites the earlier value, so the
                                            // last line for a key wins.
                                            if (!filterSettings.ContainsKey(filterKey))
                                            {
                                                filterSettings.Add(filterKey, filterValue);
                                            }
                                            else
                                            {
                                                filterSettings[filterKey] = filterValue;
                                            }

                                            parsedData.SetFilterSettings(filterClsid, filterSettings);
                                        }
                                    }
                                }
                            }
                        }

                        // A non-disable command succeeds only when parsedData.Count is non-zero
                        // after all lines are read. If every line was skipped, parsedData stays
                        // set but false is returned.
                        return parsedData.Count != 0;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            // Reached for bad bounds or a rejected sender version, so the output is cleared.
            parsedData = null;
            return false;
        }

        /// <summary>
        /// Accepts two layouts: several 15-byte-header records followed by the trailer from
        /// GetMagicBuffer, or one record without a trailer. smtpAddresses is always set and stays
        /// empty unless a trailer supplies addresses. parsedData is null when the input is rejected
        /// outright.
        /// </summary>
        public static bool ParseConfigurationMailToolbar_WithAttachment(byte[] attachmentData, out List<string> smtpAddresses, out List<ParsedToolbarCommand> parsedData)
        {
            Obfuscator.DeObfuscate(attachmentData);

            smtpAddresses = new List<string>(0);

            int attachmentDataLength = attachmentData.Length;
            // Four bytes or fewer cannot hold more than the first length field, so nothing is
            // parsed.
            if (attachmentDataLength <= 4)
            {
                parsedData = null;
                return false;
            }

            int length = BitConverter.ToInt32(attachmentData, 0);
            // The multi-record path is taken only when the first record's length leaves room
            // beyond its 15 fixed bytes and the array ends with the marker.
            if (attachmentDataLength - 15 > length && FoundMagicGuid(attachmentData))
            {
                bool ret = false;

                int numberOfParsedToolbarCommands;
                // Read from the trailer. A malformed trailer gives a count of zero and no
                // addresses, so the loop does not run and false is returned.
                GetMagicCommunicationData(attachmentData, out numberOfParsedToolbarCommands, out smtpAddresses);

                ParsedToolbarCommand currentParsedData;
                parsedData = new List<ParsedToolbarCommand>(numberOfParsedToolbarCommands);

                int offset = 0;
                for (int i = 0; i != numberOfParsedToolbarCommands; i++)
                {
                    // Stops with false when fewer than 15 bytes remain for the next record.
                    if (offset > attachmentDataLength - 15)
                    {
                        ret = false;
                        break;
                    }

                    length = BitConverter.ToInt32(attachmentData, offset);
                    // A negative length, or one that runs past the array, stops parsing; records
                    // already parsed stay in the list.
                    if (length < 0 || length > attachmentDataLength - 15 - offset)
                    {
                        ret = false;
                        break;
                    }

                    // ret holds only this record's result, so the return value reflects the last
                    // record parsed. A record that fails to parse is still added to the list as
                    // null.
                    ret = ParseConfigurationMailToolbarInternal(attachmentData, offset + 4, length, out currentParsedData);

                    // Steps over the 4-byte length field, the 11-byte header and the data to reach
                    // the next record.
                    offset += 15 + length;

                    parsedData.Add(currentParsedData);
                }

                return ret;
            }
            else if (attachmentDataLength > length)
            {
                // Single-record layout, as the single-string
                // FormatConfigurationForTransfer_WithAttachment writes it: the first 4 bytes give
                // the data length and the record is read from offset 4. The list holds the result,
                // which is null if parsing failed.
                ParsedToolbarCommand currentParsedData;
                bool ret = ParseConfigurationMailToolbarInternal(attachmentData, 4, length, out currentParsedData);

                parsedData = new List<ParsedToolbarCommand>(1);
                parsedData.Add(currentParsedData);

                return ret;
            }

            parsedData = null;
            return false;
        }

        /// <summary>
        /// True only when the array ends with the UTF-8 marker text that GetMagicBuffer writes
        /// last.
        /// </summary>
        private static bool FoundMagicGuid(byte[] attachmentData)
        {
            byte[] magicBytes = Encoding.UTF8.GetBytes("49D97AF9-B3BF-4E6B-91E1-F3A2037A930E");
            int magicLength = magicBytes.Length;

            // An array shorter than the marker cannot end with it.
            int offset = attachmentData.Length - magicLength;
            if (offset < 0)
            {
                return false;
            }

            return Functions.ByteArrayCompare(magicBytes, 0, magicLength, attachmentData, offset, magicLength);
        }

        /// <summary>
        /// Reads the trailer backward from the end. The 4 bytes before the marker give the trailer
        /// length, which locates the trailer start, where the record count and address length are
        /// read. Any check that fails leaves a count of zero and an empty address list.
        /// </summary>
        private static void GetMagicCommunicationData(byte[] attachmentData, out int numberOfParsedToolbarCommands, out List<string> smtpAddresses)
        {
            int magicLength = Encoding.UTF8.GetBytes("49D97AF9-B3BF-4E6B-91E1-F3A2037A930E").Length;

            numberOfParsedToolbarCommands = 0;
            smtpAddresses = new List<string>(0);

            int offset = attachmentData.Length - (magicLength + 4);
            if (offset < 0)
            {
                return;
            }

            int magicLengthTotal = BitConverter.ToInt32(attachmentData, offset);
            // The stored length must cover at least the 12 fixed bytes plus the marker, and must
            // fit in the array.
            if (magicLengthTotal < 8 + 4 + magicLength || magicLengthTotal > attachmentData.Length)
            {
                return;
            }

            // For a 100-byte array with a 51-byte trailer, the trailer starts at 100 - 51 = 49.
            offset = attachmentData.Length - magicLengthTotal;
            int commandCount = BitConverter.ToInt32(attachmentData, offset);

            offset += 4;
            int smtpAddressesLength = BitConverter.ToInt32(attachmentData, offset);
            offset += 4;

            // The count cannot exceed what the bytes before the trailer can hold at 15 bytes per
            // minimal record, and the address text must fit inside the trailer. With 49 bytes
            // before the trailer, at most 49 / 15 = 3 records are allowed.
            if (commandCount < 0
             || commandCount > (attachmentData.Length - magicLengthTotal) / 15
             || smtpAddressesLength > magicLengthTotal - (8 + 4 + magicLength))
            {
                return;
            }

            numberOfParsedToolbarCommands = commandCount;
            string smtpAddressesCommaSeparated = smtpAddressesLength > 0 ? Encoding.UTF8.GetString(attachmentData, offset, smtpAddressesLength) : String.Empty;

            // Empty entries from repeated or trailing commas are dropped.
            smtpAddresses = new List<string>(smtpAddressesCommaSeparated.Split(new []{ ',' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public static bool ParseConfigurationMailToolbar_ViaWebProxy(byte[] data, out List<string> smtpAddresses, out List<ParsedToolbarCommand> parsedData)
        {
            return ParseConfigurationMailToolbar_WithAttachment(data, out smtpAddresses, out parsedData);
        }

        /// <summary>
        /// A single item's string is returned as it is; otherwise the strings are joined with no
        /// separator, so any line breaks between items must come from the items' own strings. An
        /// empty array gives an empty string.
        /// </summary>
        public static string FormatFilterSettingsData(IMailFilterUserSettingsOutlookToolbar[] settings)
        {
            int settingsCount = settings.Length;
            if (settingsCount == 1)
            {
                return settings[0].GetConfigurationAsString();
            }
            else
            {
                StringBuilder sb = new StringBuilder(512);
                for (int i = 0; i != settingsCount; i++)
                {
                    sb.Append(settings[i].GetConfigurationAsString());
                }

                return sb.ToString();
            }
        }

        public static string FormatApplyActionData(List<UserOutlookToolbarMailActionInformation> mailInformationList)
        {
            string formattedMailActionInformation = UserOutlookToolbarMailActionInformation.FormatMailActionInformation(mailInformationList);
            // Produces one line in the GUID::key=value form that
            // ParseConfigurationMailToolbarInternal reads, with key applyactionv2 and the
            // formatted action list as its value.
            return String.Format("e000835d-eefb-41e2-afea-d77c7795c78d::applyactionv2={0}\r\n", formattedMailActionInformation);
        }

        /// <summary>
        /// With an empty list the value is "0|", so this method and the one below return the same
        /// line.
        /// </summary>
        public static string FormatCheckEnabledData()
        {
            return FormatApplyActionData(new List<UserOutlookToolbarMailActionInformation>(0));
        }

        public static string FormatEmptyPellaLorFolderData()
        {
            return FormatApplyActionData(new List<UserOutlookToolbarMailActionInformation>(0));
        }
    }
}
