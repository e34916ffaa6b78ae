/*
 * Singleton store for bank accounts. It can find an account by number or IBAN, adding a new one
 * when none matches, and it keeps an in-memory cache of accounts fetched by id. The private
 * constructor calls MakePersistent and then builds the caches, so Cache can be called as soon as
 * Instance returns. The find-or-create methods go to the database each time and never read or fill
 * the cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
	public class OzBankAccountManager : OzItemManager<OzBankAccount> {
        Dictionary<string, string> IDCache = null;

        // usable at low-volume lookups, where id can be created when not exists
        ConcurrentDictionary<string, OzBankAccount> CacheData = null;

        /// <summary>
        /// Lock used only while the singleton is first created.
        /// </summary>
        private static readonly object _sync = new object();

        private static OzBankAccountManager _instance;

        private void createIDCache()
        {
            IDCache = new Dictionary<string, string>();
            CacheData = new ConcurrentDictionary<string, OzBankAccount>();
        }

        /// <summary>
        /// Checks the concurrent cache first, then falls back to the manager's indexer. Only
        /// non-null results are stored, so an unknown id is looked up again on every call. If two
        /// threads load the same id at once, TryAdd keeps the first object, but each caller gets
        /// back the one it loaded.
        /// </summary>
        public OzBankAccount Cache(string id)
        {
            if (CacheData.TryGetValue(id, out OzBankAccount c)) // Id exists
                return c;

            OzBankAccount n = this[id];

            if(n == null) // n does not exist
                return null;

            CacheData.TryAdd(id, n);
            return n;
        }

        /// <summary>
        /// ToUpperInvariant runs before the emptiness check, so a null argument throws
        /// NullReferenceException. Whitespace-only input returns null, but the stored value is not
        /// trimmed: " ab1 " is queried and saved as " AB1 ". With several matches, the first one
        /// returned by the query wins. Otherwise a new account with only AccountNumber set is
        /// added.
        /// </summary>
        public OzBankAccount findOrCreateBankAccount(string AccountNumber)
        {
            AccountNumber = AccountNumber.ToUpperInvariant();

            if (string.IsNullOrEmpty(AccountNumber.Trim()))
                return null;

            // Look for an id in the database
            List<OzBankAccount> l = Select().Where(x => x.AccountNumber == AccountNumber).Query();

            if (l.Count > 0)
                return l[0];

            OzBankAccount c = new OzBankAccount();
            c.AccountNumber = AccountNumber;
            Add(c);

            return c;
        }

        /// <summary>
        /// Same flow as findOrCreateBankAccount, but it matches and fills IBANNumber. A null iban
        /// throws, and a blank one returns null.
        /// </summary>
        public OzBankAccount findOrCreateBankAccountIBAN(string iban)
        {
            iban = iban.ToUpperInvariant();

            if (string.IsNullOrEmpty(iban.Trim()))
                return null;

            // Look for an id in the database
            List<OzBankAccount> l = Select().Where(x => x.IBANNumber == iban).Query();

            if (l.Count > 0)
                return l[0];

            OzBankAccount c = new OzBankAccount();
            c.IBANNumber = iban;
            Add(c);

            return c;
        }

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists yet, and the
        /// null check is repeated inside it so only one manager is built.
        /// </summary>
        public static OzBankAccountManager Instance
        {
            get
            {
                // --- threadsafe, lazy loading singleton pattern ---
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzBankAccountManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzBankAccountManager()
        {
            MakePersistent("AppData", "CRM", "BankAccount", "BA_");
            createIDCache();
        }


	}
}
