/*
 * Wildcard connection that stands for any connected user or application implementing
 * IOzSMSApplication, excluding OzC_Any connections. It behaves like the Modbus connection
 * wildcard, but its name is set explicitly during initialisation. It has no file logging and no
 * tabs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Any modbus user")]
    [OzA_Icon("OzC_Net_TypeIcon.svg")]
    [OzA_FormHeader(DescriptionTitle = "Please provide the settings you wish to apply to this connection.", DescriptionLabel = "Any Modbus user/application")]
    [OzA_Description("This is connection that represents any user or application who can process incoming modbus messages or create outgoing messages to be sent through the modbus network.")]
    [DataContract(Name = "OzC_AnyModbusUser", Namespace = "Ozeki")]
    public class OzC_AnyModbusUser : OzC_AnyFiltered, IOzSMSApplication, IOzMonitored
    {
        public const string ID_Any_Modbus_User = "Any_Modbus_User";

        public override string CreateName(Type t)
        {
            return ID_Any_Modbus_User;
        }

        public OzC_AnyModbusUser()
            : base()
        {
        }

        /// <summary>
        /// Name and domain are reapplied on every load or creation, so saved values are replaced
        /// with "Any_Modbus_User" and "localhost".
        /// </summary>
        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformInitLoadedOrCreated(createAction);
            this.Name = ID_Any_Modbus_User;
            this.Domain = "localhost";
            // Disconnected applications and OzC_Any connections never match.
            Condition = x => x is IOzSMSApplication && !(x is OzC_Any) && x.ConnectionState == OzConnectionState.Connected;
        }
        protected override bool IsLogToFile()
        {
            return false;
        }
        public override OzVisibility GetVisiblity()
        {
            return OzVisibility.Visible;
        }
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            return new List<OzProvidedTabPage>();
        }
    }
}
