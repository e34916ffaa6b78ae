namespace Ozeki
{
    /// <summary>
    /// The 'HttpApi_CommandFactory_PublicKey' class is responsible for creating objects of 'OzApi_Command_PublicKey'.
    /// </summary>
    class OzHttpApi_CommandFactory_PublicKey : OzApi_CommandFactory
    {
        #region Constructor

        

        /// <summary>
        /// Constructor of the command factory class.
        /// </summary>
        public OzHttpApi_CommandFactory_PublicKey()
            : base(typeof(OzApi_Command_PublicKey), OzApi_ExecuteSms.Instance)
        {

        }
        #endregion

    }
}
