/*
 * Provides e-mail helpers: regex checks for addresses and domains, splitting an address into
 * mailbox and domain, and static values used for mail headers. Every static field is built once,
 * in textual order, by an Initialize method when the class is first used. Culture and date-format
 * setup log a critical trace and rethrow, so a failure there makes type initialization fail. The
 * message ID parts fall back to fixed text instead. SplitEmailAddress reuses the full-address
 * regex of ValidateEmail, so the two agree on what counts as a valid address.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform;


namespace PellaLor.Common.Net.Mail {

    [ComVisible(false)]
    public static class MailStrategy {
        [ComVisible(false)]
        public struct EmailAddressData : IEquatable<EmailAddressData> {
            public static readonly EmailAddressData Empty = new EmailAddressData(string.Empty, string.Empty);

            public readonly string Mailbox;
            public readonly string Domain;

            private readonly int _hashCode;

            internal EmailAddressData(string mailbox, string domain){
                Mailbox = mailbox;
                Domain = domain;
                // The domain's hash is multiplied by 397 and then XORed with the mailbox hash,
                // which keeps swapped values from colliding in the common case.
                _hashCode = (Domain.GetHashCode() * 397) ^ Mailbox.GetHashCode();
            }

            public string EmailAddress{
                get { return Mailbox + "@" + Domain; }
            }

            /// <summary>
            /// Because IsNullOrEmpty is used, this is true both for Empty and for a default
            /// instance whose fields are null.
            /// </summary>
            public bool IsEmpty{
                get { return string.IsNullOrEmpty(Mailbox) && string.IsNullOrEmpty(Domain); }
            }

            #region IEquatable<EmailAddressData> Members

            public override bool Equals(object obj){
                return obj is EmailAddressData && Equals((EmailAddressData)obj);
            }

            public bool Equals(EmailAddressData data){
                // String.Equals is ordinal and case-sensitive, so "Ann" and "ann" as mailboxes are
                // not equal.
                return Mailbox.Equals(data.Mailbox) && Domain.Equals(data.Domain);
            }

            #endregion

            public override int GetHashCode(){
                return _hashCode;
            }

            public override string ToString(){
                return EmailAddress;
            }
        }

        /// <summary>
        /// Added this temporary to ensure that it is possible to switch
        /// back to using MD5 calculation, just in case there is
        /// drawbacks with changing the calculation method without posting
        /// it on our web page.
        /// </summary>
        [ComVisible(false)]
        public enum CreateMailSignatureAlgorithmTypeEnum {
            MD5,
            MurMurHash3,
            Auto,
        }

        /// <summary>
        /// A 64-bit process gets MurMurHash3 and any other process gets MD5; Auto is never picked
        /// here.
        /// </summary>
        public static readonly CreateMailSignatureAlgorithmTypeEnum DEFAULT_MAIL_SIGNATURE_ALGORITHM 
            = EnvironmentEx.Is64BitMode ? 
                CreateMailSignatureAlgorithmTypeEnum.MurMurHash3 : CreateMailSignatureAlgorithmTypeEnum.MD5;

        private static readonly CultureInfo _defaultMailHeaderCulture = InitializeDefaultMailHeaderCulture();

        private static readonly string[] DATETIME_FORMATS = InitializeDateTimeFormats();

        private static readonly string _generateMessageID_Prefix = InitializeGenerateMessageID(true);
        private static readonly string _generateMessageID_Postfix = InitializeGenerateMessageID(false);

        private static readonly Regex _fullemailValidatorRegEx = InitializeRegularExpression("^([a-zA-Z0-9_]+(?:[a-zA-Z0-9-._=+]*[a-zA-Z0-9_=+])?)@([a-zA-Z0-9_]+(?:[a-zA-Z0-9-._]*[a-zA-Z0-9])?)\\.([a-zA-Z0-9_]+[a-zA-Z0-9-._]*[a-zA-Z0-9])$", RegexOptions.Compiled);

        /// <summary>
        /// Same domain part as the full address pattern without the mailbox: "example.com" passes,
        /// while "localhost" fails for lack of a dot.
        /// </summary>
        private static readonly Regex _domainValidatorRegEx = InitializeRegularExpression("^([a-zA-Z0-9_]+(?:[a-zA-Z0-9-._]*[a-zA-Z0-9])?)\\.([a-zA-Z0-9_]+[a-zA-Z0-9-._]*[a-zA-Z0-9])$", RegexOptions.Compiled);

        /// <summary>
        /// Accepts a lone "*", or a domain whose labels may also contain "*" and "?", though the
        /// final label must still end in a letter or digit.
        /// </summary>
        private static readonly Regex _wildcarddomainValidatorRegEx = InitializeRegularExpression("^([*])$|^([a-zA-Z0-9_*?]+(?:[a-zA-Z0-9-._*?]*[a-zA-Z0-9*?])?)\\.([a-zA-Z0-9_*?]+[a-zA-Z0-9-._*?]*[a-zA-Z0-9])$", RegexOptions.Compiled);
        
        private static readonly Regex _extractUrisRegEx = InitializeRegularExpression("((?:(?:http[s]?://)|(?:www[.]))(?:[^\"'<>. \r\n]+[.])+[^\"'<>. \r\n]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// Each fallback runs only if the previous attempt threw; a failure of the last one is
        /// logged and rethrown.
        /// </summary>
        private static CultureInfo InitializeDefaultMailHeaderCulture(){
            try{
                return CultureInfo.CreateSpecificCulture("en-GB");
            } catch{
                try{
                    // Attempt hard-coding to Windows culture en-GB
                    return new CultureInfo(2057);
                } catch{
                    try{
                        // Attempt hard-coding to Windows culture en-US
                        return new CultureInfo(1033);
                    } catch(Exception e){
                        TraceManager.ForceEventTrace(TraceEventType.Critical, 0, "MailStrategy.InitializeDefaultMailHeaderCulture failed ; {0} : {1}", new string[] { e.Message, e.StackTrace });
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Each variant combines a one- or two-digit day, an optional abbreviated or full day name,
        /// a two- or four-digit year, a one- or two-digit hour, and either a literal GMT or a
        /// numeric offset.
        /// </summary>
        private static string[] InitializeDateTimeFormats(){
            try{
                // Tested to make sure that it is possible to load all of these formats
                // Looking for formats that people might use, in the sense of MAIL date header
                return new string[] {
                    // spec
                    "R",
                    "r",

                    // simple one digit day formats..
                    "d MMM yy H':'mm':'ss 'GMT'",
                    "d MMM yy H':'mm':'ss zzz",
                    "d MMM yy HH':'mm':'ss 'GMT'",
                    "d MMM yy HH':'mm':'ss zzz",
                    "d MMM yyyy H':'mm':'ss 'GMT'",
                    "d MMM yyyy H':'mm':'ss zzz",
                    "d MMM yyyy HH':'mm':'ss 'GMT'",
                    "d MMM yyyy HH':'mm':'ss zzz",

                    // simple two digit day formats..
                    "dd MMM yy H':'mm':'ss 'GMT'",
                    "dd MMM yy H':'mm':'ss zzz",
                    "dd MMM yy HH':'mm':'ss 'GMT'",
                    "dd MMM yy HH':'mm':'ss zzz",
                    "dd MMM yyyy H':'mm':'ss 'GMT'",
                    "dd MMM yyyy H':'mm':'ss zzz",
                    "dd MMM yyyy HH':'mm':'ss 'GMT'",
                    "dd MMM yyyy HH':'mm':'ss zzz",

                    // day name abbrev formats..
                    "ddd, d MMM yy H':'mm':'ss 'GMT'",
                    "ddd, d MMM yy H':'mm':'ss zzz",
                    "ddd, d MMM yy HH':'mm':'ss 'GMT'",
                    "ddd, d MMM yy HH':'mm':'ss zzz",
                    "ddd, d MMM yyyy H':'mm':'ss 'GMT'",
                    "ddd, d MMM yyyy H':'mm':'ss zzz",
                    "ddd, d MMM yyyy HH':'mm':'ss 'GMT'",
                    "ddd, d MMM yyyy HH':'mm':'ss zzz",

                    // day name abbrev, two digit day
                    "ddd, dd MMM yy H':'mm':'ss 'GMT'",
                    "ddd, dd MMM yy H':'mm':'ss zzz",
                    "ddd, dd MMM yy HH':'mm':'ss 'GMT'",
                    "ddd, dd MMM yy HH':'mm':'ss zzz",
                    "ddd, dd MMM yyyy H':'mm':'ss 'GMT'",
                    "ddd, dd MMM yyyy H':'mm':'ss zzz",
                    "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'",
                    "ddd, dd MMM yyyy HH':'mm':'ss zzz",


                    // day name full, one digit day
                    "dddd, d MMM yy H':'mm':'ss 'GMT'",
                    "dddd, d MMM yy H':'mm':'ss zzz",
                    "dddd, d MMM yy HH':'mm':'ss 'GMT'",
                    "dddd, d MMM yy HH':'mm':'ss zzz",
                    "dddd, d MMM yyyy H':'mm':'ss 'GMT'",
                    "dddd, d MMM yyyy H':'mm':'ss zzz",
                    "dddd, d MMM yyyy HH':'mm':'ss 'GMT'",
                    "dddd, d MMM yyyy HH':'mm':'ss zzz",

                    // day name full, two digit day
                    "dddd, dd MMM yy H':'mm':'ss 'GMT'",
                    "dddd, dd MMM yy H':'mm':'ss zzz",
                    "dddd, dd MMM yy HH':'mm':'ss 'GMT'",
                    "dddd, dd MMM yy HH':'mm':'ss zzz",
                    "dddd, dd MMM yyyy H':'mm':'ss 'GMT'",
                    "dddd, dd MMM yyyy H':'mm':'ss zzz",
                    "dddd, dd MMM yyyy HH':'mm':'ss 'GMT'",
                    "dddd, dd MMM yyyy HH':'mm':'ss zzz",

                    // other formats permitted..
                    "s", // auto universal sortable date time
                    "u", // auto universal sortable date time for sortable pattern (same as s) but with offset 
                };
            } catch(Exception e){
                // Rethrowing here stops the static initialization of the whole class.
                TraceManager.ForceEventTrace(TraceEventType.Critical, 0, "MailStrategy.InitializeDateTimeFormats failed ; {0} {1}", new string[] { e.Message, e.StackTrace });
                throw;
            }
        }

        private static Regex InitializeRegularExpression(string regex, RegexOptions options){
            try{
                return new Regex(regex, options);
            } catch(Exception e){
                // The retry clears the Compiled flag, so the recursion goes at most one level
                // deep. If the uncompiled build also throws, that failure is logged and rethrown.
                if((options & RegexOptions.Compiled) == RegexOptions.Compiled){
                    // Complexx regex failed compiling - attempt to load uncompiled (slower..)
                    return InitializeRegularExpression(regex, options & ~RegexOptions.Compiled);
                }
                TraceManager.ForceEventTrace(TraceEventType.Critical, 0, "MailStrategy.InitializeRegularExpression failed ; {0} ; {1} {2}", new string[] { regex, e.Message, e.StackTrace });
                throw;
            }
        }

        /// <summary>
        /// Builds the text before the ID when isPrefix is true and the text after it otherwise. A
        /// failure in either case is logged and replaced by fixed text rather than rethrown, so it
        /// never stops class initialization.
        /// </summary>
        private static string InitializeGenerateMessageID(bool isPrefix){
            if(isPrefix){
                try{
                    return "<" + WhitelabelConfiguration.ProductShortName + "-";
                } catch(Exception e){
                    TraceManager.ForceEventTrace(TraceEventType.Critical, 0, "MailStrategy.InitializeGenerateMessageID(true) failed ; {0} {1}", new string[] { e.Message, e.StackTrace });
                    return "<SEM-";
                }
            } else{
                try{
                    return "@" + EnvironmentEx.NetworkName + ">";
                } catch(Exception e){
                    TraceManager.ForceEventTrace(TraceEventType.Critical, 0, "MailStrategy.InitializeGenerateMessageID(false) failed ; {0} {1}", new string[] { e.Message, e.StackTrace });
                    return "@UnknownNetworkName.local>";
                }
            }
        }

        #region ValidateEmail, ValidateDomain

        /// <summary>
        /// Validate single domain consisting of NameLabel+"."+TopLevelLabel
        /// </summary>
        /// <remarks>
        /// See http://en.wikipedia.org/wiki/Domain_name for reference to wikipedia and domain name specification
        /// </remarks>
        public static bool ValidateDomain(string domain){
            // Null is not screened here, and Regex.Match throws ArgumentNullException for it.
            return _domainValidatorRegEx.Match(domain).Success;
        }

        /// <summary>
        /// Validate single email to be username+"@"+TopLevelDomain where TopLevelDomain is composed of domain as required here.
        /// </summary>
        public static bool ValidateEmail(string email){
            return _fullemailValidatorRegEx.Match(email).Success;
        }

        #endregion

        #region SplitEmailAddress

        /// <summary>
        /// Split a valid email into its mailbox and domain. Anything ValidateEmail would refuse,
        /// null included, gives EmailAddressData.Empty.
        /// </summary>
        public static EmailAddressData SplitEmailAddress(string emailAddress){
            // Empty is returned before the regex runs, because Regex.Match would throw on null.
            if(string.IsNullOrEmpty(emailAddress)){
                return EmailAddressData.Empty;
            }
            Match match = _fullemailValidatorRegEx.Match(emailAddress);
            if(!match.Success){
                return EmailAddressData.Empty;
            }
            // Group 1 is the mailbox; groups 2 and 3 are the domain's name and final label.
            return new EmailAddressData(match.Groups[1].Value, match.Groups[2].Value + "." + match.Groups[3].Value);
        }

        #endregion


        /// <summary>
        /// Only carriage return and line feed count; any other character, including other Unicode
        /// line separators, gives false.
        /// </summary>
        public static bool IsEndOfLineMarker(char chr){
            return chr == '\r' || chr == '\n';
        }
    }
}
