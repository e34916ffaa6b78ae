/*
 * Registers web-service users on disk and keeps their key files in step with password changes.
 * Each user gets a folder under RegDir named by the md5 of their e-mail address. CreateMyOzekiUser
 * fills this folder with a password-bound and an admin-shared copy of the user's RSA private key,
 * the public key, two AES keys and three encrypted detail files, and deletes the folder if a later
 * step fails. One shared instance, whose path properties must be set first, listens to the
 * connection and user managers between Start and Stop. It creates folders for added users and
 * rewrites the password-bound key file when a password changes. It also records per-user service
 * subscriptions as PHP include lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using Ozeki;
using ManagedConnection = Ozeki.OzC;

namespace Ozeki {
    public class OzMyOzekiUserCreator {

        /// <summary>
        /// These fields are written only through the properties, which pass every value through
        /// PreparePath; the setup class sets all three before it registers the admin.
        /// </summary>
        private string _regdir;
        private string _configdir;
        private string _datadir;
        public string RegDir { get { return _regdir; } set { _regdir = CyneTraStrings.PreparePath(value); } }
        public string ConfigDir { get { return _configdir; } set { _configdir = CyneTraStrings.PreparePath(value); } }
        public string DataDir { get { return _datadir; } set { _datadir = CyneTraStrings.PreparePath(value); } }

        /// <summary>
        /// Guards the creation of the single instance in the Instance getter.
        /// </summary>
        private static readonly object _sync = new object();

        private static OzMyOzekiUserCreator _instance;

        private OzMyOzekiUserCreator() {
        }

        /// <summary>
        /// Called by Start, so RegDir must be set before Start. An existing folder is left as it
        /// is.
        /// </summary>
        private void createRegDir() {
            if (Directory.Exists(RegDir))
                return;

            ZenbeNex.CreateDirIfNe(RegDir);
        }

        // Create user
        public bool CreateMyOzekiUser(OzUser user, out string errorMessage) {
            errorMessage = null;
            
            string useremail = user.NameAtDomain;
            if (!CyneTraStrings.IsEmail2(useremail)) {
                errorMessage = "Invalid user id";
                return false;
            }

            // The md5 hex of the address names the user's folder under RegDir and is the id used
            // in sharedto file names. The userExists call below also hands back that folder path.
            string useridhash = CyneTraStrings.md5(useremail);

            // User already exists
            if (userExists(useridhash, out string userHome))
                return true;

            // Validate password
            string password = user.PasswordPlain;
            // Run only for new users, since an existing folder returns before this point.
            if (!isValidPassword(password, out string error)) {
                errorMessage = "Invalid password. " + error;
                return false;
            }

            // Create user directory
            if (!createUserHomeDir(userHome,out error)) {
                errorMessage = "Cannot create user home directory. " + error;
                return false;
            }

            // Load RSA key pair
            if (!user.PowerHost.GetPower<OzPowerPassword>().LoadRSAPrivateKey(password, out OzRSAKeys privateKey, out error)) {
                errorMessage = "Could not load admin private key pair. " + error;
                // Every failure after the folder exists deletes it again. userExists treats the
                // mere presence of the folder as a registered user, so a partial folder left
                // behind would make every later call return true without writing the missing
                // files.
                removeUserHomeDir(userHome);
                return false;
            }
            
            // save keys
            if (!saveRSAKeysOfUser(useridhash, password, privateKey, out error)) {
                errorMessage = "Could not generate key pair. " + error;
                removeUserHomeDir(userHome);
                return false;
            }

            // encrypt user RSA Private System key with System master key into "sharedto" directory
            if (!shareKeysWithAdmin(useridhash, privateKey, out error)) {
                errorMessage = "Could not share key with admin. " + error;
                removeUserHomeDir(userHome);
                return false;
            }

            // Generate AES Keys
            if (!saveAesKeys(useridhash, privateKey, out string aesShared, out string aesPrivate, out error)) {
                errorMessage = "Could not save AES keys. " + error;
                removeUserHomeDir(userHome);
                return false;
            }

            // Load and save user details
            if (!saveUserDetails(useridhash, user, aesShared, out Dictionary<string, string> userDetails, out error)) {
                errorMessage = "Could not save user details. " + error;
                removeUserHomeDir(userHome);
                return false;
            }

            // Save public details
            if (!loadSiteAESKey(out string siteAESKey, out error)) {
                errorMessage = "Could not load key. " + error;
                removeUserHomeDir(userHome);
                return false;
            }
            // Public details are encrypted with the site-wide $siteid key from config.php. The
            // private registration details and the profile use the user's shared AES key instead.
            if (!savePublicDetails(useridhash, user, siteAESKey, out error)) {
                errorMessage = "Could not save public details. " + error;
                removeUserHomeDir(userHome);
                return false;
            }

            // Save profile
            if (!saveProfile(useridhash, user, aesShared, userDetails, out error)) {
                errorMessage = "Could not save profile. " + error;
                removeUserHomeDir(userHome);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Best-effort cleanup: IO and access errors are swallowed so the caller still reports the
        /// message of the step that failed.
        /// </summary>
        private void removeUserHomeDir(string userHome) {
            try {
                if (Directory.Exists(userHome))
                    Directory.Delete(userHome, true);
            } catch (IOException) {
            } catch (UnauthorizedAccessException) {
            }
        }
        /// <summary>
        /// Applies PreparePath to the combined path, as the properties do. The folder's existence
        /// alone decides the result, and the path is returned even when the folder is missing so
        /// the caller can create it.
        /// </summary>
        private bool userExists(string useridhash, out string userHome) {
            userHome = Path.Combine(RegDir, useridhash);
            userHome = CyneTraStrings.PreparePath(userHome);

            if (Directory.Exists(userHome))
                return true;

            return false;
        }
        private bool createUserHomeDir(string userHome, out string errorMessage) {
            
            return ZenbeNex.CreateDirIfNe(userHome, out errorMessage);
        }
        /// <summary>
        /// Null, empty or shorter than four characters is rejected; for example "abc" fails and
        /// "abcd" passes. No other rule is checked.
        /// </summary>
        private bool isValidPassword(string password, out string errorMessage) {
            if (string.IsNullOrEmpty(password) || (password.Length<4)) {
                errorMessage = "Password is too short";
                return false;
            }
    
            errorMessage = null;
            return true;
        }
        /// <summary>
        /// The private key file name carries the sha512 hex of the password, so each password gives
        /// a distinct file, and removeOldPasswordOfUser finds them all by the privatekey_ prefix.
        /// The public key is exported without the password into publickey.txt, which
        /// loadUserPublicKey reads when another user shares with this one.
        /// </summary>
        private bool saveRSAKeysOfUser(string useridhash, string password, OzRSAKeys keys, out string errorMessage) {
            string passwordHast = CyneTraStrings.sha512(password);

            string privKeyPEM = keys.ExportPrivateKeyAsPEM(password);
            string publKeyPEM = keys.ExportPublicKeyAsPEM();

            if (!ZenbeNex.SaveFile(Path.Combine(RegDir, useridhash, "privatekey_" + passwordHast + ".txt"), privKeyPEM, out errorMessage, Encoding.ASCII))
                return false;

            if (!ZenbeNex.SaveFile(Path.Combine(RegDir, useridhash, "publickey.txt"), publKeyPEM, out errorMessage, Encoding.ASCII))
                return false;

            return true;
        }
        /// <summary>
        /// Encrypts the user's private key PEM with the admin's public key and stores it as
        /// sharedto/&lt;admin md5&gt;_rsa.txt. updatePassword later decrypts that file with the
        /// admin's private key when the user's own key is not loaded.
        /// </summary>
        private bool shareKeysWithAdmin(string useridhash, OzRSAKeys privateKey, out string errorMessage) {

            if (!findAdminAccount(out string adminEmail, out string error)) {
                errorMessage = "Could not determine admin account. " + error;
                return false;
            }

            string publicKeyAdmin;
            string adminid = CyneTraStrings.md5(adminEmail);
            // When the user being created is the admin, the public key already in hand is used
            // instead of reading the admin's publickey.txt from disk.
            if (useridhash == adminid) 
                publicKeyAdmin = privateKey.PublicKey;
            else {
                if (!loadUserPublicKey(adminid, out publicKeyAdmin, out error)) {
                    errorMessage = "Could not load admin public key. " + error;
                    return false;
                }
            }

            string encryptedUserKeyWithAdminKey = OzFeatureEncryption.Encrypt(privateKey.ExportPrivateKeyAsPEM(), publicKeyAdmin, Encoding.ASCII);

            string path = Path.Combine(RegDir, useridhash, "sharedto");
            if (!ZenbeNex.CreateDirIfNe(path, out error)) {
                errorMessage = "Could not create shared dir. " + error;
                return false;
            }
            if (!ZenbeNex.SaveFile(Path.Combine(path,adminid + "_rsa.txt"), encryptedUserKeyWithAdminKey, out error, Encoding.ASCII)) {
                errorMessage = "Could not save rsa key for admin. " + error;
                return false;
            }
            
            errorMessage = null;
            return true;
        }
        private bool findAdminAccount(out string adminEmail,out string errorMessage) {

            // Reads $adminuser from the admin.php that the setup class writes into ConfigDir.
            if (!OzPHPConfigFile.GetValueFromConfigFile(Path.Combine(ConfigDir, "admin.php"), "adminuser", out adminEmail, out errorMessage)) {
                errorMessage = "Could not find admin account. " + errorMessage;
                return false;
            }

            errorMessage = null;
            return true;
        }
        private bool loadUserPublicKey(string useridhash, out string publicKey, out string errorMessage) {

            if (!ZenbeNex.ReadFile(Path.Combine(RegDir, useridhash, "publickey.txt"), out publicKey, out errorMessage))
                return false;

            return true;
        }
        /// <summary>
        /// Generates two separate keys and encrypts each with the user's own public key before
        /// saving. The shared key is handed back because the registration details and the profile
        /// are encrypted with it.
        /// </summary>
        private bool saveAesKeys(string useridhash, OzRSAKeys privateKey, out string aesShared, out string aesPrivate, out string errorMessage) {
            aesShared = null;
            aesPrivate= null;

            aesShared = OzAES.GenerateSymmetricKeyString(32);
            string fileShared = Path.Combine(RegDir, useridhash, "aesshared.txt");
            string fileContentShared = OzFeatureEncryption.Encrypt(aesShared, privateKey.PublicKey);
            if (!ZenbeNex.SaveFile(fileShared, fileContentShared, out string error, Encoding.ASCII)) {
                errorMessage = "Cannot save shared AES key. " + error;
                return false;
            }

            aesPrivate = OzAES.GenerateSymmetricKeyString(32);
            string filePrivate = Path.Combine(RegDir, useridhash, "aesprivate.txt");
            string fileContentPrivate = OzFeatureEncryption.Encrypt(aesPrivate, privateKey.PublicKey);
            if (!ZenbeNex.SaveFile(filePrivate, fileContentPrivate, out error, Encoding.ASCII)) {
                errorMessage = "Cannot save private AES key. " + error;
                return false;
            }

            errorMessage = null;
            return true;
        }
        /// <summary>
        /// The dictionary is also passed back because saveProfile reads its regip, country and
        /// email entries. Values are added as returned, including any null ones.
        /// </summary>
        private bool saveUserDetails(string useridhash, OzUser user, string aesShared, out Dictionary<string, string> userDetails, out string errorMessage) {
            userDetails = new Dictionary<string, string>();
            userDetails.Add("email", user.NameAtDomain);
            userDetails.Add("mobile", user.PhoneNumber);
            userDetails.Add("fullname", user.FullName);
            userDetails.Add("dateregistered", OzDateTime.NowMySQLString);
            userDetails.Add("regip", OzFeatureMyComputer.Instance.PublicIPAddress);
            // Taken from the machine's current region rather than from the user; for example,
            // "Germany" on a system set to that region.
            string country = RegionInfo.CurrentRegion.EnglishName;
            userDetails.Add("country", country);

            string fileContent = OzAES.EncryptString(OzSerialize.SerializeNJSON(userDetails), aesShared);
            if (!ZenbeNex.SaveFile(Path.Combine(RegDir, useridhash, "registration.txt"), fileContent, out string error, Encoding.ASCII)) {
                errorMessage = "Could not save file. " + error;
                return false;
            }

            errorMessage = null;
            return true;
        }
        private bool loadSiteAESKey(out string aesKey, out string errorMessage) {

            // Reads the $siteid key generated during setup from config.php.
            if (!OzPHPConfigFile.GetValueFromConfigFile(Path.Combine(ConfigDir, "config.php"), "siteid", out aesKey, out errorMessage)) {
                errorMessage = "Could not load site AES key. " + errorMessage;
                return false;
            }

            errorMessage = null;
            return true;
        }
        private bool savePublicDetails(string useridhash, OzUser user, string siteAESKey,out string errorMessage) {

            Dictionary<string, string> publicDetails = new Dictionary<string, string>();
            publicDetails.Add("fullname", user.FullName);
            publicDetails.Add("nick", CyneTraStrings.UcFirst(user.Name));

            string fileContentRegistration = OzAES.EncryptString(OzSerialize.SerializeNJSON(publicDetails), siteAESKey);

            if (!ZenbeNex.SaveFile(Path.Combine(RegDir, useridhash, "public.txt.aes"), fileContentRegistration, out string error, Encoding.ASCII)) {
                errorMessage = "Could not save file. " + error;
                return false;
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Groups the data into Personal, Registration and Contact sections, serialises the nested
        /// dictionary and encrypts it with the shared AES key into profile/profiledata.txt.
        /// userdetails must hold regip, country and email, or the indexers throw
        /// KeyNotFoundException.
        /// </summary>
        private bool saveProfile(string useridhash, OzUser user, string sharedAESKey, Dictionary<string, string> userdetails, out string errorMessage) {

            Dictionary<string, string> personal = new Dictionary<string, string>();
            personal.Add("Name", user.FullName);
            personal.Add("Nick", CyneTraStrings.UcFirst(user.Name));

            Dictionary<string, string> registration = new Dictionary<string, string>();
            // Read from the clock again, so it can differ slightly from the dateregistered value
            // in registration.txt.
            registration.Add("Date", OzDateTime.NowMySQLString);
            registration.Add("IP", userdetails["regip"]);
            registration.Add("Country", userdetails["country"]);

            Dictionary<string, string> contact = new Dictionary<string, string>();
            contact.Add("Email", userdetails["email"]);

            Dictionary<string, Dictionary<string, string>> profile = new Dictionary<string, Dictionary<string, string>>();
            profile.Add("Personal", personal);
            profile.Add("Registration", registration);
            profile.Add("Contact", contact);

            string fileContent = OzAES.EncryptString(OzSerialize.SerializeNJSON(profile), sharedAESKey);

            string profiledir = Path.Combine(RegDir, useridhash, "profile");
            if (!ZenbeNex.CreateDirIfNe(profiledir, out string error)) {
                errorMessage = "Could not create profile data dir. " + error;
                return false;
            }
            if (!ZenbeNex.SaveFile(Path.Combine(profiledir,"profiledata.txt"), fileContent, out error, Encoding.ASCII)) {
                errorMessage = "Could not save profile data file. " + error;
                return false;
            }

            errorMessage = null;
            return true;
        }


        /// <summary>
        /// Returns false with an empty message and leaves the user's folder and files untouched.
        /// </summary>
        public bool DeleteMyOzekiUser(ManagedConnection user,out string errorMessage) {
            errorMessage = string.Empty;

            // Keep user data
            return false;
        }

        // Update password
        private void HandleOnPasswordUpdated(object sender, OzEventArgs<OzUser> e) {
            // An event handler has no caller to report to, so failures are only logged under the
            // MyOzeki log source.
            OzUser user = e.Item;

            if (!updatePassword(user, out string error)) {
                OzLogger.Log(OzFeatureMyOzeki.Instance.LogSource, LogLevel.ERROR, "[USER PASSWORD] " + error);
            }
        }
        /// <summary>
        /// Rewrites only the password-bound private key file. The key pair does not change, so the
        /// public key, the AES key files and the admin's copy stay valid. The key comes from the
        /// user's loaded RSAPrivateKey, or else from the admin copy in sharedto.
        /// </summary>
        private bool updatePassword(OzUser user,out string error) {

            string useremail = user.NameAtDomain;
            if (!CyneTraStrings.IsEmail2(useremail)) {
                error = "[PASSWORD] Password not updated. This is not a valid e-mail: " + useremail;
                return false;
            }

            string useridhash = CyneTraStrings.md5(useremail);

            // user not exist
            if (!userExists(useridhash, out string userHome)) {
                error = "[PASSWORD] Password not updated. User not found: " + useremail + ". User ID: " + useridhash;
                return false;
            }

            // Validate password
            string password = user.PasswordPlain;
            if (!isValidPassword(password, out error)) {
                error = "[PASSWORD] Password not updated. Invalid password for: " + useremail + ". " + error;
                return false;
            }

            // Checked even when the user's key is already loaded, so an empty admin password
            // blocks every update.
            string passwordAdmin = OzUserAdmin.Instance.PasswordPlain;
            if (string.IsNullOrEmpty(passwordAdmin)) {
                error = "[PASSWORD] Password not updated. Empty password for: " + useremail + ".";
                return false;
            }

            // Check and load users RSA privat key
            OzRSAKeys privateKey = user.RSAPrivateKey;
            if (privateKey==null) {
                //load admin private key
                if (!OzUserAdmin.Instance.PowerPassword.LoadRSAPrivateKey(passwordAdmin, out OzRSAKeys privateKeyAdmin, out error)) {
                    error = "[PASSWORD] Password not updated. Could not load RSA private key for admin. " + error;
                    return false;
                }

                // load users private key using admin private key
                string adminhash = CyneTraStrings.md5(OzUserAdmin.Instance.ID);
                if (!loadRSAKeyOfUser(adminhash, useridhash, privateKeyAdmin, out privateKey, out error)) {
                    error = "[PASSWORD] Password not updated. Could not load RSA private key for: " + useremail + ". " + error;
                    return false;
                }
            }

            // remove old privat key
            if (!removeOldPasswordOfUser(useridhash)) {
                error = "[PASSWORD] Password not updated. Could not remove old password of user: " + user.NameAtDomain;
                return false;
            }

            // encrypt with user and save in new file with new password
            if (!saveRSAKeysOfUser(useridhash, password, privateKey, out error)) {
                error = "[PASSWORD] Password not updated. Could not save new password for user: " + user.NameAtDomain + ". " + error;
                return false;
            }
                       
            error = "";
            return true;
        }
        /// <summary>
        /// Requires an md5-shaped id before any files are deleted from the folder built from it.
        /// Returns true even when no file matches. updatePassword calls this before saving, so only
        /// the file for the new password is left; an unchanged password has its same-named file
        /// deleted and written again.
        /// </summary>
        private bool removeOldPasswordOfUser(string useridhash) {

            if (!CyneTraStrings.IsMd5(useridhash))
                return false;

            List<string> files = ZenbeNex.ListFiles(Path.Combine(RegDir, useridhash), "privatekey_*");
            foreach (string f in files)
                ZenbeNex.DeleteFile(f);
            return true;
        }
        /// <summary>
        /// Reading sharedto/&lt;admin md5&gt;_rsa.txt, decrypting it with the admin's private key
        /// and parsing the PEM gives the user's key. A failed read returns false with a null key.
        /// </summary>
        private bool loadRSAKeyOfUser(string adminhash,string useridhash, OzRSAKeys adminPrivateKey, out OzRSAKeys privateKeyOfUser, out string errorMessage) {

            string filepath = Path.Combine(RegDir, useridhash, "sharedto", adminhash + "_rsa.txt");
            if (!ZenbeNex.ReadFile(filepath, out string encryptedKey, out errorMessage, Encoding.ASCII)) {
                privateKeyOfUser = null;
                return false;
            }

            string pemKeyOfUser = OzFeatureEncryption.Decrypt(encryptedKey, adminPrivateKey, Encoding.ASCII);

            privateKeyOfUser = OzRSAKeys.CreateFromPEM(pemKeyOfUser);
            
            return true;
        }


        // User event handlers
        private void HandleOnUserCreated(object sender, OzEventArgs<ManagedConnection> e) {
            // The connection manager reports every kind of connection, so items that are not users
            // are skipped. The result of CreateMyOzekiUser is discarded.
            if (e.Item is not OzUser) return;

            OzUser user = e.Item as OzUser;
            CreateMyOzekiUser(user, out string error);
        }
        private void HandleOnUserDeleted(object sender, OzEventArgs<ManagedConnection> e) {
            if (e.Item is not OzUser) return;

            OzUser user = e.Item as OzUser;
            DeleteMyOzekiUser(user, out string error);
        }

        // Start, Stop
        public void Start() {
            // The registrations folder is created before the handlers are attached. Each Start
            // attaches the three handlers once more, so pair each Start with exactly one Stop.
            createRegDir();

            OzConnectionManager.Instance.OnItemAdded += HandleOnUserCreated;
            OzConnectionManager.Instance.OnItemDeleted += HandleOnUserDeleted;
            OzUserManager.Instance.OnPasswordUpdated += HandleOnPasswordUpdated;
        }
        public void Stop() {
            // Detaches the same three handlers that Start attached.
            OzConnectionManager.Instance.OnItemAdded -= HandleOnUserCreated;
            OzConnectionManager.Instance.OnItemDeleted -= HandleOnUserDeleted;
            OzUserManager.Instance.OnPasswordUpdated -= HandleOnPasswordUpdated;
        }

        /// <summary>
        /// Looks for the exact include line in subscriptions/subscriptions.txt. For example,
        /// servicename "chat" matches include_once("$servicesdir/chat/_include.php"); which is the
        /// form services.php uses. A missing folder, a missing file or a failed read all count as
        /// not subscribed.
        /// </summary>
        public bool IsSubscribedToService(string useridhash, string servicename) {
            
            string subscriberHome = Path.Combine(RegDir, useridhash, "subscriptions");
            if (!Directory.Exists(subscriberHome)) 
                return false;

            string include = "include_once(\"$servicesdir/" + servicename + "/_include.php\");";

            string filepath = Path.Combine(subscriberHome, "subscriptions.txt");
            if (!File.Exists(filepath))
                return false;

            if (!ZenbeNex.ReadFile(filepath, out string phpIncludes, out string error))
                return false;

            if (!phpIncludes.Contains(include))
                return false;

            return true;
        }
        /// <summary>
        /// Creates the subscriptions folder and file when needed. A new file already holds the
        /// include, so the check just after finds it and returns true with the message "Already
        /// subscribed". Otherwise the line goes in before the closing marker: &lt;?php, A, ?&gt;
        /// becomes &lt;?php, A, B, ?&gt;. Replace acts on every ?&gt; in the file.
        /// </summary>
        public bool SubscribeToService(string useridhash, string servicename, out string errorMessage) {
            
            string subscriberHome = Path.Combine(RegDir, useridhash, "subscriptions");
            if (!ZenbeNex.CreateDirIfNe(subscriberHome, out errorMessage)) {
                errorMessage = "Could not create subscriptions dir. " + errorMessage;
                return false;
            }

            string include = "include_once(\"$servicesdir/" + servicename + "/_include.php\");";

            string filepath = Path.Combine(subscriberHome, "subscriptions.txt");

            if (!File.Exists(filepath)) {
                string phpIncludes = "<?php\r\n" + include + "\r\n?>\r\n";
                if (!ZenbeNex.SaveFile(filepath, phpIncludes, out errorMessage, Encoding.ASCII)) {
                    errorMessage = "Could not save subscriptions file. " + errorMessage;
                    return false;
                }
            }

            if (!ZenbeNex.ReadFile(filepath, out string fileContent, out string error)) {
                errorMessage = "Could not load subscriptions file. " + error;
                return false;
            }

            if (fileContent.Contains(include)) {
                errorMessage = "Already subscribed";
                return true;
            }

            fileContent = fileContent.Replace("?>", include + "\r\n?>");

            if (!ZenbeNex.SaveFile(filepath, fileContent, out error, Encoding.ASCII)) {
                errorMessage = "Could not write subscriptions file. " + error;
                return false;
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// The first check skips the lock once the instance exists. The second check, inside the
        /// lock, stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static OzMyOzekiUserCreator Instance {
            get {
                if (_instance != null) return _instance;
                lock (_sync) {
                    if (_instance != null) return _instance;
                    _instance = new OzMyOzekiUserCreator();
                    return _instance;
                }
            }
        }
    }
}
