/*
 * Implements the publickey API command, which needs no authentication and takes no input besides
 * the optional response format. Execute ignores the context and returns a basic result with code
 * 200 and an empty message. Its single response parameter, publickey, holds the PublicKey value of
 * OzFeatureEncryption.RSAKey. The same OzFeatureEncryption class decrypts long passwords in the
 * authenticate command.
 */
namespace Ozeki
{
    /// <summary>
    /// The 'OzApi_Command_PublicKey' class represents a http reqeust issued on the Ozeki 10 HTTP API. Using this command it is possible to download the public key.
    /// </summary>
    [OzA_NiceTypeName("PublicKey")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResultBasic))]
    [OzA_Description("This method can be used to download the public key of Ozeki 10.")]
    public class OzApi_Command_PublicKey : OzApi_Command
    {
        #region Constructor


        #endregion

        #region interface

        /// <summary>
        /// Defines if this command requires athentication. If 'true' the command can be called without authenitcation.
        /// </summary>
        public override bool RequiresAuthorization { get { return false; } }

        /// <summary>
        /// The name of the command e.g.: 'authenticate', 'sendsms', etc.
        /// </summary>
        public override string Name
        {
            get
            {
                return "publickey";
                
            }
        }
        /// <summary>
        /// After the gateway accepts the authentication request, the gateway will return a response page indicating that the authentication was successful. The content of the webpage is formatted according to the responseformat parameter. Possible values are: xml | json | html.
        /// </summary>
        [OzA_Api_Param("responseformat", "After the gateway accepts the authentication request, the gateway will return a response page indicating that the authentication was successful. The content of the webpage is formatted according to the responseformat parameter. Possible values are: json | xml | html", "responseformat=json", false, false)]
        public string responseformat { get; set; }


        /// <summary>
        /// Method to execute the function of the command.
        /// </summary>
        public override OzApi_CommandResult Execute(OzApi_Context context)
        {
            // No parameters or context values are read, so the result depends only on the current
            // RSA key.
            return createResonse();
        }

        private OzApi_CommandResultBasic createResonse()
        {
            // The code is the literal 200 rather than a response-code enum value, and the key is
            // added through the collection initializer of ResponseParams.
            return new OzApi_CommandResultBasic()
            {
                Command = "authenticate",
                Code = 200,
                Message = "",
                ResponseParams =
                {
                    {"publickey", OzFeatureEncryption.RSAKey.PublicKey }
                }
            };
        }
        public override string GetExampleRequestHeader()
        {
            
            // Sample request URL carrying only the action parameter.
            return "https://127.0.0.1:9508/api?action=publickey";
        }

        #endregion

    }
}
