namespace Ozeki
{
    /// <summary>
    /// The 'OzHttpApi_CommandFactory_Authenticate' class is responsible for creating objects of 'OzApi_Command_Authenticate'.
    /// </summary>
    class OzHttpApi_CommandFactory_Authentiate : OzApi_CommandFactory
    {
        #region Constructor



        /// <summary>
        /// Constructor of the command factory class.
        /// </summary>
        public OzHttpApi_CommandFactory_Authentiate()
            : base(typeof(OzApi_Command_Authenticate), OzApi_ExecuteSms.Instance)
        {

        }
        #endregion

    }
}
