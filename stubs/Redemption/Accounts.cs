// Stand-in for Redemption's accounts: IRDOAccount and the kinds IRDOPOP3Account, IRDOIMAPAccount, IRDOHTTPAccount,
// IRDOLDAPAccount, IRDOMAPIAccount and IRDOPSTAccount, with the 1-based collection RDOAccounts (the Redemption COM
// interop, renamed into this namespace; no Redemption here): views over the accounts of the in-memory mail store.
using System.Collections;
using System.Collections.Generic;
using Stubs.Mail;

namespace PellaLor.Exchange.Platform.Exchange.Client.Redemption {
    public interface IRDOAccount {
        string Name { get; }
        rdoAccountType AccountType { get; }
    }

    public interface IRDOPOP3Account : IRDOAccount {
        string SMTPAddress { get; }
        RDOStore DeliverToStore { get; }
    }

    public interface IRDOIMAPAccount : IRDOAccount {
        string SMTPAddress { get; }
        RDOStore Store { get; }
    }

    public interface IRDOHTTPAccount : IRDOAccount {
        string SMTPAddress { get; }
        RDOStore Store { get; }
    }

    public interface IRDOLDAPAccount : IRDOAccount {
    }

    public interface IRDOMAPIAccount : IRDOAccount {
    }

    public interface IRDOPSTAccount : IRDOAccount {
    }

    /// <summary>An account; the view's class is the account's kind (an Exchange or other account is this class).</summary>
    public class RDOAccount : IRDOAccount {
        internal RDOAccount(RDOSession session, Account account) {
            Session = session;
            Data = account;
        }

        internal static RDOAccount Create(RDOSession session, Account account) {
            switch (account.Kind) {
                case AccountKind.POP3:
                    return new RDOPOP3Account(session, account);
                case AccountKind.IMAP:
                    return new RDOIMAPAccount(session, account);
                case AccountKind.HTTP:
                    return new RDOHTTPAccount(session, account);
                case AccountKind.LDAP:
                    return new RDOLDAPAccount(session, account);
                case AccountKind.MAPI:
                    return new RDOMAPIAccount(session, account);
                case AccountKind.PST:
                    return new RDOPSTAccount(session, account);
                default:
                    return new RDOAccount(session, account);
            }
        }

        internal RDOSession Session { get; }
        internal Account Data { get; }

        public string Name {
            get { return Data.Name; }
        }

        public rdoAccountType AccountType {
            get { return (rdoAccountType)Data.Kind; }
        }

        public string SMTPAddress {
            get { return Data.SmtpAddress; }
        }

        internal RDOStore AccountStore {
            get { return Data.Store != null ? RDOStore.Create(Session, Data.Store) : null; }
        }
    }

    public class RDOPOP3Account : RDOAccount, IRDOPOP3Account {
        internal RDOPOP3Account(RDOSession session, Account account)
            : base(session, account) {
        }

        public RDOStore DeliverToStore {
            get { return AccountStore; }
        }
    }

    public class RDOIMAPAccount : RDOAccount, IRDOIMAPAccount {
        internal RDOIMAPAccount(RDOSession session, Account account)
            : base(session, account) {
        }

        public RDOStore Store {
            get { return AccountStore; }
        }
    }

    public class RDOHTTPAccount : RDOAccount, IRDOHTTPAccount {
        internal RDOHTTPAccount(RDOSession session, Account account)
            : base(session, account) {
        }

        public RDOStore Store {
            get { return AccountStore; }
        }
    }

    public class RDOLDAPAccount : RDOAccount, IRDOLDAPAccount {
        internal RDOLDAPAccount(RDOSession session, Account account)
            : base(session, account) {
        }
    }

    public class RDOMAPIAccount : RDOAccount, IRDOMAPIAccount {
        internal RDOMAPIAccount(RDOSession session, Account account)
            : base(session, account) {
        }
    }

    public class RDOPSTAccount : RDOAccount, IRDOPSTAccount {
        internal RDOPSTAccount(RDOSession session, Account account)
            : base(session, account) {
        }
    }

    public class RDOAccounts : IEnumerable {
        private readonly RDOSession _session;
        private readonly IList<Account> _accounts;

        internal RDOAccounts(RDOSession session) {
            _session = session;
            _accounts = session.Profile.Accounts;
        }

        public int Count {
            get { return _accounts.Count; }
        }

        /// <summary>1-based.</summary>
        public RDOAccount Item(object Index) {
            // Only numbered lookup works here: Convert.ToInt32 parses a numeric string such as "2"
            // but throws FormatException for an account name, whereas Redemption's
            // RDOAccounts.Item also accepts the account's name.
            return RDOAccount.Create(_session, _accounts[System.Convert.ToInt32(Index) - 1]);
        }

        public IEnumerator GetEnumerator() {
            foreach (Account account in _accounts) {
                yield return RDOAccount.Create(_session, account);
            }
        }
    }
}
