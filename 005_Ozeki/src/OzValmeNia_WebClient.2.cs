/*
 * Sends account requests to the account API URL taken from the feature configuration: existence
 * check, creation, login and security-question setup. Each request is a dictionary of string
 * pairs, and the reply's status fields decide the result. Creation generates missing RSA and AES
 * keys and uploads them encrypted in several ways: the private key under the password, the AES
 * keys under the account's own RSA public key, and copies of all three under the admin public key
 * that AccountExists stores in the configuration. Login sends a password hash, decrypts the
 * returned key material with the password, and saves any changes through the account manager.
 * Failures return false or UnknownError with errorMessage set, and most of them are logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public class OzValmeNia_WebClient
    {
        private static OzValmeNia_WebClient _instance;
        private static readonly object sync = new object();
        public static OzValmeNia_WebClient Instance
        {
            get
            {
                // Every read goes through CreateInstance, which returns at once after the first
                // creation without taking the lock.
                CreateInstance();
                return _instance;
            }
        }

        #region Protocol

        public bool AccountSetSecurityQuestions(OzValmeNia account, OzSecurityQuestions secq, out string errorMessage)
        {
            string serverUrl = OzFeatureValmeNia.Instance.Config.Url + "?api=account&srv=api";

            // The answers are trimmed and lowercased before they are joined. For example, "Paris "
            // and "Rex" give the passphrase "parisrex", so later recovery needs the same answers
            // normalised the same way.
            string qr1 = secq.Answer1.Trim().ToLower() + secq.Answer2.Trim().ToLower();
            /*** encrypt private key ***/
            string encryptedPrivateKey = account.RSAKeys.ExportPrivateKeyAsPEM(qr1);                                    

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("action", "setsecurityquestions");
            data.Add("question1", secq.Question1);
            data.Add("question2", secq.Question2);
            // Only the questions and the passphrase-protected private key are sent, never the
            // answers themselves.
            data.Add("encryptedprivatekey", encryptedPrivateKey);
            
            Dictionary<string, string> response;
            string responseBody;
            // This is the only request here that is signed with the account's user ID and RSA
            // keys. Create, exists and login use the unsigned call.
            if (OzJsonApiClient.HttpJSONRequestSigned(serverUrl, account.UserID, account.RSAKeys, data, out response, out responseBody,
                out errorMessage))
            {
            }
            else
            {
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }

            // The reply must contain "status". Any value other than "OK" is reported using the
            // server's "errormessage" field.
            if (response["status"] == "OK")
            {
                errorMessage = "";
                return true;
            }
            else
            {
                errorMessage = "Server response: '" + response["errormessage"] + "'.";

                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }
        }
        


        /// <summary>
        /// Builds the whole key set for a new account, uploads it with an encrypted registration
        /// record, and returns true only when the server answers "OK".
        /// </summary>
        public bool AccountCreate(OzValmeNia accountToCreate, out string errorMessage)
        {
            string serverUrl = OzFeatureValmeNia.Instance.Config.Url + "?api=account&srv=api";
            // The user ID is the MD5 of the email and the password travels only as a SHA-512 hash.
            // AccountExists and AccountLogin derive the same values, so the server can match the
            // same account.
            string userid = CyneTraStrings.md5(accountToCreate.Email);
            string pwhash = CyneTraStrings.sha512(accountToCreate.Password);

            // Keys already on the account are reused. A new RSA pair is made only when none
            // exists, and each AES key is generated only when its string is empty: 32 random
            // bytes, which is 44 Base64 characters.
            if (accountToCreate.RSAKeys == null) accountToCreate.RSAKeys = new OzRSAKeys();
            // The private key PEM is protected by the account password. updateValmeNia later
            // decrypts the returned copy with the same password at login.
            string privateKey = accountToCreate.RSAKeys.ExportPrivateKeyAsPEM(accountToCreate.Password);
            string publicKey = accountToCreate.RSAKeys.ExportPublicKeyAsPEM();

            if (string.IsNullOrEmpty(accountToCreate.AESKeyPrivate))
                accountToCreate.AESKeyPrivate = Convert.ToBase64String(OzAES.GenerateSymmetricKey(32));

            string aesPrivateKeyString = accountToCreate.AESKeyPrivate;
            // Both AES key strings are encrypted with the account's own RSA public key, so only
            // the holder of the private key can recover them at login.
            string aesPrivateKeyEncrypted = OzFeatureEncryption.Encrypt(aesPrivateKeyString, accountToCreate.RSAKeys.PublicKey, Encoding.ASCII, false, false);

            if (string.IsNullOrEmpty(accountToCreate.AESKeyShared))
                accountToCreate.AESKeyShared = Convert.ToBase64String(OzAES.GenerateSymmetricKey(32));

            string aesSharedKeyString = accountToCreate.AESKeyShared;
            string aesSharedKeyEncrypted = OzFeatureEncryption.Encrypt(aesSharedKeyString, accountToCreate.RSAKeys.PublicKey, Encoding.ASCII, false, false);

            string countryCode = "";
            // The country stays empty when there is no phone number or the parser finds no country
            // for it.
            if (!string.IsNullOrEmpty(accountToCreate.PhoneNumber))
            {
                Tuple<OzCountryCode, string> ccp = OzCountryCodeParser.GetCountryCodeAndAreaCodeByPhoneNumber(accountToCreate.PhoneNumber);
                if (ccp != null && ccp.Item1 != null)
                    countryCode = ccp.Item1.Country;
            }

            Dictionary<string, string> regInfo = new Dictionary<string, string>()
            {
                { "fullname", accountToCreate.Name },
                { "mobile", accountToCreate.PhoneNumber },
                { "email", accountToCreate.Email },
                { "country", countryCode },
                { "dateregistered", OzDateTime.NowMySQLString },
                { "regip", OzFeatureMyComputer.Instance.PublicIPAddress }
            };
            // The registration details are serialized to JSON and encrypted with the shared AES
            // key. updateValmeNia reads fullname, mobile and email back out of this record.
            string ser = OzSerialize.SerializeNJSON(regInfo);
            string secretInfo = OzFeatureEncryption.EncryptAES_Base64Key(ser, aesSharedKeyString);

            // The admin key comes from the configuration, where AccountExists stores it. The
            // private key is exported here without a passphrase and then encrypted, together with
            // both AES keys, under the admin public key.
            OzRSAKeys msa = OzFeatureValmeNia.Instance.Config.MyOzekiAdminPublicKey;
            string accountPrivateKeyClear = accountToCreate.RSAKeys.ExportPrivateKeyAsPEM(null);
            string privateKeyAdmin = OzRSAEncrypt.EncryptLarge(msa.PublicKey, accountPrivateKeyClear, Encoding.ASCII, 32, true);

            string aesPrivateKeyAdmin = OzFeatureEncryption.Encrypt(aesPrivateKeyString, msa.PublicKey, Encoding.ASCII, false, false);
            string aesSharedKeyAdmin = OzFeatureEncryption.Encrypt(aesSharedKeyString, msa.PublicKey, Encoding.ASCII, false, false);

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("action", "create");
            data.Add("userid", userid);
            data.Add("pwhash", pwhash);
            data.Add("fullname", accountToCreate.Name);
            data.Add("privatekey", privateKey);
            data.Add("publickey", publicKey);
            data.Add("aesprivatekey", aesPrivateKeyEncrypted);
            data.Add("aessharedkey", aesSharedKeyEncrypted);
            data.Add("registration", secretInfo);
            data.Add("rsakey_admin", privateKeyAdmin);
            data.Add("aesprivatekey_admin", aesPrivateKeyAdmin);
            data.Add("aessharedkey_admin", aesSharedKeyAdmin);
            Dictionary<string, string> response;
            string responseBody;
            if (OzJsonApiClient.HttpJSONRequest(serverUrl, data, out response, out responseBody, out errorMessage))
            {
            }
            else
            {
                // A transport failure gets the email prepended to the message before logging.
                errorMessage = "Account creation error " + accountToCreate.Email + ". " + errorMessage;
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }

            if (response["status"] == "OK")
            {
                errorMessage = "";
                return true;
            }
            else
            {
                errorMessage = "Could not create account. The server says '" + response["errormessage"] + "'.";

                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }
        }

        /// <summary>
        /// Returns a three-way result. UnknownError covers a failed request, a reply without
        /// "accountstatus" and any status value other than "found" or "notfound".
        /// </summary>
        public AccountExistResult AccountExists(string email, out string errorMessage)
        {
            string serverUrl = OzFeatureValmeNia.Instance.Config.Url + "?api=account&srv=api";
            string userid = CyneTraStrings.md5(email);

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("action", "exists");
            data.Add("userid", userid);
            Dictionary<string, string> response;
            string responseBody;
            if (OzJsonApiClient.HttpJSONRequest(serverUrl, data, out response, out responseBody, out errorMessage))
            {
            }
            else
            {
                errorMessage = "Could not contact myozeki.com to verify account " + email + ". " + errorMessage;
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return AccountExistResult.UnknownError;
            }

            if (!response.ContainsKey("accountstatus"))
            {
                errorMessage = "Could not verify account. Accountstatus is not present in the response. The store server says '" + responseBody + "'.";
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return AccountExistResult.UnknownError;
            }

            // Whenever the reply carries a non-empty admin public key, it is parsed and saved to
            // the configuration, so AccountCreate can use it. If parsing fails, the method returns
            // AccountDoesNotExist with a message and no log entry, before the account status is
            // checked.
            if (response.ContainsKey("adminpublickey"))
            {
                if (!string.IsNullOrEmpty(response["adminpublickey"]))
                {
                    try
                    {
                        string adminPublicKey = response["adminpublickey"];
                        OzRSAKeys rsa = OzRSAKeys.CreateFromPEM(adminPublicKey, null);
                        OzFeatureValmeNia.Instance.Config.MyOzekiAdminPublicKey = rsa; 
                        OzFeatureValmeNia.Instance.ConfigSave();
                    }
                    catch
                    {
                        errorMessage = "Invalid rsa public key";
                        return AccountExistResult.AccountDoesNotExist;
                    }
                }
            }


            if (response["accountstatus"] == "notfound")
            {
                errorMessage = "";
                return AccountExistResult.AccountDoesNotExist;
            }
            else if (response["accountstatus"] == "found")
            {
                errorMessage = "";
                return AccountExistResult.AccountExists;
            }
            else
            {
                errorMessage = "Could not verify account. Myozeki.com says '" + responseBody + "'.";

                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return AccountExistResult.UnknownError;
            }
        }

        /// <summary>
        /// Sends the credential hashes and a description of this machine. On an "OK" reply it makes
        /// sure the account is registered locally, then merges the key material and details the
        /// server returned.
        /// </summary>
        public bool AccountLogin(OzValmeNia account, out string errorMessage)
        {
            string serverUrl = OzFeatureValmeNia.Instance.Config.Url + "?api=account&srv=api";
            string userid = CyneTraStrings.md5(account.Email);
            string pwhash = CyneTraStrings.sha512(account.Password);

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("action", "login");
            data.Add("userid", userid);
            data.Add("pwhash", pwhash);
            // The station, hardware and system descriptions go with every login request.
            data.Add("stationid", OzFeatureMyComputer.StationID);
            data.Add("hardwareid", OzFeatureMyComputer.Instance.Hardware.ID);
            data.Add("hardwareserial", OzFeatureMyComputer.HardwareID);
            data.Add("devicename", OzFeatureMyComputer.Instance.HardwareDescription.DeviceName);
            data.Add("os", OzFeatureMyComputer.Instance.HardwareDescription.OSVersion);
            data.Add("hdd", OzHDDInformationProvider.GetDescription());
            data.Add("ram", OzMemoryInformationProvider.GetDescription());
            data.Add("cpu", OzCPUInformationProvider.GetCPUDescription());
            Dictionary<string, string> response;
            string responseBody;
            if (OzJsonApiClient.HttpJSONRequest(serverUrl, data, out response, out responseBody, out errorMessage))
            {
            }
            else
            {
                account = null;
                errorMessage = "Account login error. " + errorMessage;
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }


            if (response["status"] != "OK")
            {
                errorMessage = "Account login error. The server says '" + response["errormessage"] + "'.";
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }

            // The account is added to the manager before updateValmeNia runs, so its UpdateItem
            // call refers to a stored account. If an account with the same email already exists,
            // the passed object is not added, but it is still the one updated.
            findOrCreateValmeNia(account);
            if (updateValmeNia(account, response, out errorMessage))
            {
            }
            else
            {
                errorMessage = "Account details error. " + errorMessage;
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }

            OzLogger.Log(account.M.LogSource, LogLevel.Info, "Successful login");

            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Matching uses an exact, case-sensitive comparison on the Email string.
        /// </summary>
        private void findOrCreateValmeNia(OzValmeNia account)
        {
            var existingAccount = OzValmeNiaManager.Instance.Select()
                .Where(a => a.Email == account.Email)
                .First();

            if (existingAccount != null)
                return;

            OzValmeNiaManager.Instance.Add(account);
        }

        /// <summary>
        /// Updates a top level account with server connection details
        /// </summary>
        private bool updateValmeNia(OzValmeNia account, Dictionary<string, string> details, out string errorMessage)
        {
            // The manager is updated only when some field actually differs, so a login that
            // returns identical data stores nothing.
            bool changed = false;

            if (details.ContainsKey("privatekey"))
            {
                if (!string.IsNullOrEmpty(details["privatekey"]))
                {
                    string privateRSAKeyString = details["privatekey"];
                    try
                    {
                        // The PEM is decrypted with the account password. A wrong password or bad
                        // PEM throws and ends the method with an error. The keys are replaced only
                        // when the private key differs.
                        OzRSAKeys rsa = OzRSAKeys.CreateFromPEM(privateRSAKeyString, account.Password);
                        if (account.RSAKeys == null || account.RSAKeys.PrivateKey != rsa.PrivateKey)
                        {
                            account.RSAKeys = rsa;
                            changed = true;
                        }
                    }
                    catch
                    {
                        errorMessage = "Could not decrypt rsa private key";
                        return false;
                    }
                }
            }

            string privateAESKeyString = null;
            if (details.ContainsKey("aesprivatekey"))
            {
                if (!string.IsNullOrEmpty(details["aesprivatekey"]))
                {
                    string privateAESKeyEncrypted = details["aesprivatekey"];
                    try
                    {
                        // Both AES keys need the RSA keys for decryption. When the account has
                        // none, these entries are skipped without an error.
                        if (account.RSAKeys != null)
                        {
                            privateAESKeyString = OzFeatureEncryption.Decrypt(privateAESKeyEncrypted, account.RSAKeys, Encoding.ASCII, false, false);
                            if (account.AESKeyPrivate != privateAESKeyString)
                            {
                                account.AESKeyPrivate = privateAESKeyString;
                                changed = true;
                            }
                        }
                    }
                    catch
                    {
                        errorMessage = "Could not decrypt aes private key";
                        return false;
                    }
                }
            }

            // This stays null unless the shared key is decrypted in this call. The registration
            // step below requires it, so a reply without "aessharedkey" leaves name, phone and
            // email unchanged.
            string sharedAESKeyString = null;
            if (details.ContainsKey("aessharedkey"))
            {
                if (!string.IsNullOrEmpty(details["aessharedkey"]))
                {
                    string sharedAesKeyEncrypted = details["aessharedkey"];
                    try
                    {
                        if (account.RSAKeys != null)
                        {
                            sharedAESKeyString = OzFeatureEncryption.Decrypt(sharedAesKeyEncrypted, account.RSAKeys, Encoding.ASCII, false, false);
                            if (account.AESKeyShared != sharedAESKeyString)
                            {
                                account.AESKeyShared = sharedAESKeyString;
                                changed = true;
                            }
                        }
                    }
                    catch
                    {
                        errorMessage = "Could not decrypt aes shared key";
                        return false;
                    }
                }
            }

            if (details.ContainsKey("registration") && !string.IsNullOrEmpty(details["registration"]) && !string.IsNullOrEmpty(sharedAESKeyString))
            {
                string secretInfoEncrypted = details["registration"];
                try
                {
                    string secretInfoSer = OzFeatureEncryption.DecryptAES_Base64key(secretInfoEncrypted, sharedAESKeyString);
                    if (!string.IsNullOrEmpty(secretInfoSer))
                    {
                        // Values are read as objects and converted with ToString. The email stored
                        // in this record can overwrite the account's Email.
                        Dictionary<string, object> secretInfo = OzSerialize.DeserializeNJSON<Dictionary<string, object>>(secretInfoSer);
                        if (secretInfo.ContainsKey("fullname"))
                        {
                            string accountFullName = secretInfo["fullname"].ToString();
                            if (account.Name != accountFullName)
                            {
                                changed = true;
                                account.Name = accountFullName;
                            }
                        }
                        if (secretInfo.ContainsKey("mobile"))
                        {
                            string accountMobile = secretInfo["mobile"].ToString();
                            if (account.PhoneNumber != accountMobile)
                            {
                                changed = true;
                                account.PhoneNumber = accountMobile;
                            }
                        }
                        if (secretInfo.ContainsKey("email"))
                        {
                            string accountEmail = secretInfo["email"].ToString();
                            if (account.Email != accountEmail)
                            {
                                changed = true;
                                account.Email = accountEmail;
                            }
                        }
                    }
                }
                catch
                {
                    errorMessage = "Could not decrypt private key";
                    return false;
                }
            }

            if (changed)
            {
                OzValmeNiaManager.Instance.UpdateItem(account);
            }

            errorMessage = "";
            return true;
        }
        #endregion

        #region private

        /// <summary>
        /// Double-checked creation: the second null check inside the lock makes sure only one
        /// instance is ever assigned.
        /// </summary>
        public static void CreateInstance()
        {
            if (_instance != null) return;

            lock (sync)
            {
                if (_instance == null)
                {
                    _instance = new OzValmeNia_WebClient();
                }
            }
        }
        private OzValmeNia_WebClient()
        {
        }
        #endregion 
    }
}
