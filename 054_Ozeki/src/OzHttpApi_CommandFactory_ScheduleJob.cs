namespace Ozeki
{
    /// <summary>
    /// The 'OzHttpApi_CommandFactory_ScheduleJob' class is responsible for creating objects of 'OzApi_Command_ScheduleJob'.
    /// </summary>
	class OzHttpApi_CommandFactory_ScheduleJob : OzApi_CommandFactory
	{
		#region Constructor
        /// <summary>
        /// Constructor of the command factory class.
        /// </summary>
        public OzHttpApi_CommandFactory_ScheduleJob()
            : base(typeof(OzApi_Command_ScheduleJob), OzApi_ExecuteSms.Instance)
        {

        }
        #endregion
    }
}
