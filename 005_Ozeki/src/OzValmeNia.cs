using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Valmenia")]
    [OzA_Icon("User_top_menu.svg")]
    [OzA_FormHeader(
        DescriptionTitle = "Valmenia",
        DescriptionLabel = "Configure your Ozeki store account details. You can change the name, password and phone number."
        )]
    [DataContract(Name = "OzValmeNia", Namespace = "Ozeki")]
    public class OzValmeNia : OzManagedItem, IOzAccount
    {
        public const string Session_AccountID = "ValmeNiaID";
        public const string Session_AccountPassword = "ValmeNiaPassword";
        public const string Session_AccountEmail = "ValmeNiaEmail";
        public const string Session_AccountRegDate = "ValmeNiaRegDate";

        private string _fullName;
        private string _email;
        private string _phoneNumber;
        private string _password;

        private OzRSAKeys _RSAKeys;
        private string _RSAKeysAsPEM;

        private string _AESKeyShared;
        private string _AESKeyPrivate;

        /////////////////////
        /// Database
        /////////////////////

        /// <summary>
        /// Full name.
        /// Data base table column name: name
        /// </summary>
        [OzA_SQLColumn("name", OzDataType.Varchar255)]
        [DataMember]
        [OzA_Merge(Type = OzA_Merge.MergeType.NotNull)]
        [OzA_NiceTypeName("Name")]
        [OzA_Form(
        "Name",
        Label = "Name",
        Order = 0,
        Type = typeof(OzGPC_TextBox),
        InitParameters = new object[] { "", "John Smith" },
        TabPage = "General",
        GroupBox = "Your full name",
        LabelPosition = OzA.LabelPosition.Before,
        CSSStyle = "width: 100%; font-size:21px",
        Description = "Please enter your full name"
        )]
        [OzA_Details_ControlTable("Name", Name = "Full name", Section = "Connection", Order = 0)]
        [OzA_List("Name", Name = "Full name", Order = 0)]
        public string Name
        {
            get { return _fullName; }
            set
            {
                if (_fullName == value) { return; } // duplicate set attempt
                _fullName = value;
                CallOnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Email address.
        /// Data base table column name: email
        /// </summary>
        [DataMember]
        [OzA_SQLColumn("email", OzDataType.Varchar255)]
        [OzA_ComboOption()]
        [OzA_Merge(Type = OzA_Merge.MergeType.Exclude)]
        [OzA_List("Email", Type = typeof(OzGPC_MailTo))]
        [OzA_Form("Email",
        Type = typeof(OzGPC_EmailBox),
        Label = "Email",
        TabPage = "General",
        GroupBox = "E-mail",
        Order = 2,
        Description = "Please enter your e-mail address. You will use this as your login name.",
        LabelPosition = OzA.LabelPosition.Before,
        CSSStyle = "width: 100%; font-size:21px"

        )]
        [OzA_Details_ControlTable("Email", Section = "Connection", Order = 12)]
        public string Email
        {
            get { return _email; }
            set
            {
                if (_email == value) { return; } // duplicate set attempt
                _email = value;
                CallOnPropertyChanged("Email");
            }
        }
        public string UserID { get { return CyneTraStrings.md5(Email); } }

        /// <summary>
        /// Phone number storage.
        /// Data base table column name: phonenumber
        /// </summary>
        [DataMember]
        [OzA_SQLColumn("phonenumber", OzDataType.Varchar255)]
        [OzA_Merge(Type = OzA_Merge.MergeType.ConcatenateIfDifferent)]
        [OzA_Details_ControlTable("Tel", Type = typeof(OzGPC_Label_PhoneNumber), Section = "Connection", Order = 11)]
        [OzA_Validator(typeof(OzValidator_PhoneNumberEditor))]
        [OzA_List("Tel", Type = typeof(OzGPC_Label_PhoneNumber))]

        [OzA_Form("Tel",
        Type = typeof(OzGPC_PhoneNumberEditor),
        Label = "Mobile phone",
        GroupBox = "Mobile phone",
        Order = 6,
        TabPage = "General",
        LabelPosition = OzA.LabelPosition.Before,
        CSSStyle = "max-width: 100%; width: 100%; font-size:21px",
        Description = "Enter your mobile number (used for authentication)")]
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                if (_phoneNumber == value) { return; } // duplicate set attempt
                _phoneNumber = value;
                CallOnPropertyChanged("Tel");
            }
        }

        /// <summary>
        /// Password storage.
        /// </summary>
        [DataMember]
        [OzA_Form("Password",
        Type = typeof(OzGPC_PasswordEditor),
        GroupBox = "Password",
        TabPage = "General",
        Description = "Please pick a strong password.",
        LabelPosition = OzA.LabelPosition.Before,
        CSSStyle = "width: 100%; font-size:21px",
        Label = "Password",
        Order = 3)]
        public string Password
        {
            get { return _password; }
            set
            {
                if (_password == value) { return; } // duplicate set attempt
                _password = value;
                if (value != null)
                {
                    if (_RSAKeys != null && !string.IsNullOrEmpty(_RSAKeysAsPEM))
                    {
                        _RSAKeysAsPEM = _RSAKeys.ExportPrivateKeyAsPEM(Password);
                    }
                }
            }
        }



        //Rsa keys in memory
        public OzRSAKeys RSAKeys
        {
            get
            {
                if (_RSAKeys != null)
                {
                    return _RSAKeys;
                }

                if (string.IsNullOrEmpty(_RSAKeysAsPEM))
                {
                    return null;
                }

                _RSAKeys = OzRSAKeys.CreateFromPEM(_RSAKeysAsPEM, Password);

                return _RSAKeys;
            }
            set
            {
                _RSAKeys = value;
                if (value != null)
                {
                    _RSAKeysAsPEM = RSAKeys.ExportPrivateKeyAsPEM(Password);
                }
            }
        }

        //Database access
        /// <summary>
        /// RSA keys.
        /// </summary>
        [DataMember]
        public string RSAKeysAsPEM
        {
            get
            {
                if (!string.IsNullOrEmpty(_RSAKeysAsPEM))
                {
                    return _RSAKeysAsPEM;
                }

                //Export RSA keys as protected PEM
                if (RSAKeys == null)
                {
                    return null;
                }

                _RSAKeysAsPEM = RSAKeys.ExportPrivateKeyAsPEM(Password);

                return _RSAKeysAsPEM;
            }
            set
            {
                _RSAKeysAsPEM = value;

                if (value != null)
                {
                    if (RSAKeys == null && !string.IsNullOrEmpty(Password))
                    {
                        _RSAKeys = OzRSAKeys.CreateFromPEM(_RSAKeysAsPEM, Password);
                    }
                }
            }
        }

        [DataMember]
        public string AESKeyShared
        {
            get { return _AESKeyShared; }
            set { _AESKeyShared = value; }
        }

        [DataMember]
        public string AESKeyPrivate
        {
            get { return _AESKeyPrivate; }
            set { _AESKeyPrivate = value; }
        }

        public override string ToString()
        {
            return Email;
        }

        private bool _isLoggedin = false;

        public bool IsLoggedIn()
        {
            return _isLoggedin;
        }

        /// <summary>
        /// Logs in from the "Connect to myOzeki account server" dialog using a background job.
        /// Calls either the OnLoginSuccessful or the OnLoginFailed events.
        /// </summary>
        public void Login()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUSync.RunJobSync("OzValmeNia/Login", delegate
            {
                string errorMessage;
                LoginSynchronized(out errorMessage);
            });
        }

        /// <summary>
        /// Does'n use a background job to use the login.
        /// Please either use the Login() function or call this function in
        /// your own background job.
        /// </summary>
        /// <returns>True if login was successful, false otherwise.</returns>
        public bool LoginSynchronized(out string errorMessage)
        {
            bool l_success = OzValmeNia_WebClient.Instance.AccountLogin(this, out errorMessage);
            if (l_success)
            {
                callOnLoginSuccessful();
                return l_success;
            }

            callOnLoginFailed(errorMessage);
            return l_success;
        }

        /// <summary>
        /// Logs out from the account server. The Logout() function must be called when
        /// logging out successfully from the myOzeki account management server.
        /// After this call again the IsLoggedIn() function will return false. In order to be able
        /// to get the right result when calling the IsLoggedIn() function on some client side object
        /// the client side code must cache the information returned by the server when calling the OnLoginSuccessful
        /// event handler.
        /// </summary>
        public void Logout()
        {
            _isLoggedin = false;
            OzFeatureBackground.Instance.BackgroundThreadCPUSync.RunJobSync("OzValmeNia/Logout", delegate
            {
                callOnLogout();
            });
        }

        //OnLoginSuccessful
        public event EventHandler OnLoginSuccessful;
        private void callOnLoginSuccessful()
        {
            _isLoggedin = true;

            try
            {
                OnLoginSuccessful?.Raise(this, EventArgs.Empty);
            }
            catch (Exception l_exception)
            {
                OzLogger.Log(M.LogSource, LogLevel.ERROR, "Error processing OnLoginSuccessful event. " + l_exception.Message);
            }
        }

        //OnLoginFailed
        public event EventHandler<OzEventArgs<string>> OnLoginFailed;
        private void callOnLoginFailed(string errorMessage)
        {
            _isLoggedin = false;

            try
            {
                OnLoginFailed?.Raise(this, new OzEventArgs<string>(errorMessage));
            }
            catch (Exception l_exception)
            {
                OzLogger.Log(M.LogSource, LogLevel.ERROR, "Error processing OnLoginFailed event. " + l_exception.Message);
            }
        }

        //OnLogout
        public event EventHandler OnLogout;
        private void callOnLogout()
        {
            try
            {
                OnLogout?.Raise(this, EventArgs.Empty);
            }
            catch (Exception l_exception)
            {
                OzLogger.Log(M.LogSource, LogLevel.ERROR, "Error processing OnLogout event. " + l_exception.Message);
            }
        }

        private void setupLogging()
        {
            if (string.IsNullOrEmpty(Email))
            {
                return;
            }

            string logName = "Account_" + CyneTraStrings.ToFileName(Email);

            if (M.LogSource.Name == logName)
            {
                return;
            }

            M.LogSource = OzLogSource.Create(logName);
            OzSystemLogger.ExcludeFromSyslog(M.LogSource);

            ZenbeNex.CreateDirIfNe(Path.Combine(ZenbeNex.DataDir, "Logs", "ValmeNia", "Accounts"));
            OzLogConsumerFile.CreateLogFile(M.LogSource, Path.Combine("ValmeNia", "Accounts", logName));
        }

        /// <summary>
        /// Gets the personal details of this account
        /// </summary>
        /// <returns>The personal details as an valmenia managed item. The returned object has the following properties and has nothing else. - Name - Email address - Phone number</returns>
        public OzValmeNia GetPersonalDetails()
        {
            return new OzValmeNia() { Name = Name, Email = Email, PhoneNumber = PhoneNumber };
        }

        /// <summary>
        /// This function is evoked for loaded or newly created objects.
        /// Use if instead of the constructor. The constructor is called for each
        /// copy and you don't want to create file log sources for copies.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            setupLogging();
            base.InitLoadedOrCreated(createAction);
        }

        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            setupLogging();
            return base.HandleOnUpdated(type);
        }
    }
}
