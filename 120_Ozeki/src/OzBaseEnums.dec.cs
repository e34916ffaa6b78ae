using System;
using System.Linq;

namespace Ozeki
{
    #region OzEnumDirection 

    /// <summary>
    /// With implicit values, Left is 0 and None is last at 6. A zeroed value is therefore Left, not
    /// None.
    /// </summary>
    public enum OzEnumDirection : Byte
    {
        [OzA_NiceTypeName("Left")]
        Left,

        [OzA_NiceTypeName("Right")]
        Right,

        [OzA_NiceTypeName("Up")]
        Up,

        [OzA_NiceTypeName("Down")]
        Down,

        [OzA_NiceTypeName("ZoomIn")]
        ZoomIn,

        [OzA_NiceTypeName("ZoomOut")]
        ZoomOut,

        [OzA_NiceTypeName("None")]
        None
    }

    #endregion

    #region OzProcessingEventType

    /// <summary>
    /// The values skip 0 and 2, so default(OzProcessingEventType) matches no named member. The
    /// numbering differs from the OzQType values for the same states, so the two cannot be cast
    /// into each other.
    /// </summary>
    public enum OzProcessingEventType : Byte
    {
        [OzA_NiceTypeName("In")]
        In = 1,

        [OzA_NiceTypeName("Submit accepted")]
        Submit_Accepted = 3,

        [OzA_NiceTypeName("Submit rejected")]
        Submit_Rejected = 4,

        [OzA_NiceTypeName("Delivered")]
        Submit_Accepted_Delivered = 5,

        [OzA_NiceTypeName("Delivery failed")]
        Submit_Accepted_DeliveryFailed = 6
    }

    #endregion

    #region OzDeliveryReportMethod

    /// <summary>
    /// Int-based, with no display names, unlike most enums in this file. None is the 0 default.
    /// </summary>
    public enum OzDeliveryReportMethod
    {
        None,
        ReportOnly,
        ReportWithReferencedMessage,
    }

    #endregion

    #region OzPersistanceType

	public enum OzPersistanceType : Byte
    {
		[OzA_NiceTypeName("Memory")]
        Memory = 0,

		[OzA_NiceTypeName("Files")]
        Files = 1,

		// The values below name how the connection itself keeps its data (the database it is
		// defined on, until restart, the stored object only); the connection's queues are kept in
		// files only for Files.
		[OzA_NiceTypeName("Defined")]
        Defined = 2,

		[OzA_NiceTypeName("Until restart")]
        Restart = 3,

		[OzA_NiceTypeName("Object level")]
        PersistObjectLevel = 4
    }

    #endregion

    #region OzPosition

    public enum OzPosition
    {
        First, Last
    }

    #endregion

    #region OzReportLevel

    public enum OzReportLevel
    {
        Detailed, Basic,
        Success, Server
    }

    #endregion

    #region OzDelegateEventLogWriter

    public delegate void OzDelegateEventLogWriter(string eventLog);

    #endregion

    #region OzProgramStarter

    /// <summary>
    /// Defines a method signature for starting a program from command arguments.
    /// </summary>
    /// <param name="args">The command arguments.</param>
    public delegate void OzProgramStarter(String[] args);

    #endregion

    #region OzNGValueCheckType

    /// <summary>
    /// Returns a bool for the given value properties.
    /// </summary>
    public delegate bool OzNGValueCheckType(OzNGValueProperties valueProp); 

    #endregion

    #region OzDefaultRouteOption

    /// <summary>
    /// The values are implicit from 0: Enabled 0, Disabled 1, DefaultRouteTarget 2,
    /// DefaultRouteSource 3.
    /// </summary>
    public enum OzDefaultRouteOption : int 
    {
        Enabled, Disabled, DefaultRouteTarget, DefaultRouteSource,
        Create_Destination_Only, AllowAll, OutputDeviceOnly, SendMessageToAllRoutes
    }

    #endregion

    #region OzPowerRegistrationMode

    /// <summary>
    /// How a power registered for an owner type (OzPowerHost.PowerRegistrationForType) comes to
    /// the items of that type: Default only to items created after it, which may go without it
    /// later; Forced to every item, created or loaded; Dependency to every item, before the
    /// item's own powers, which may rely on it.
    /// </summary>
    public enum OzPowerRegistrationMode 
    {
        ExactType, ExactTypeAndChildren,
        Default, Forced, Dependency
    }

    #endregion

    #region OzPasswordHashMaker

    /// <summary>
    /// Takes the username as well as the password, so the resulting hash can depend on both.
    /// </summary>
    public delegate string OzPasswordHashMaker(string username, string password);

    #endregion

    #region OzExtensionLoadMode

    /// <summary>
    /// LoadAll is 0, so an unset mode loads everything.
    /// </summary>
    public enum OzExtensionLoadMode : byte
    {
        LoadAll,
        LoadLimited,
    }

    #endregion
}
