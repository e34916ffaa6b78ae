/*
 * Wildcard connection that stands for any connected Modbus-capable connection other than an
 * OzC_Any. It has a fixed name and the localhost domain, so its manager key is always
 * "Any_Modbus_Connection@localhost". CreateAnyModbusConnection returns the instance already
 * registered under that key, or else creates one and registers it as a protected item. It has no
 * file logging and no tabs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Any modbus connection")]
    [OzA_Icon("OzC_Net_TypeIcon.svg")]
    [OzA_FormHeader(DescriptionTitle = "Please provide the settings you wish to apply to this connection.", DescriptionLabel = "Any Modbus Connection")]
    [OzA_Description("This connection is used to select any Modbus capable connection that can forward Modbus messages to the modbus slave devices.")]
    [DataContract(Name = "OzC_AnyModbusConnection", Namespace = "Ozeki")]
    public class OzC_AnyModbusConnection : OzC_AnyFiltered, IOzModbusConnection, IOzLogSource
    {
        public const string ID_Any_Modbus_Connection = "Any_Modbus_Connection";

        /// <summary>
        /// The name is the same for every instance, so there can be only one such entry per domain.
        /// </summary>
        public override string CreateName(Type t)
        {
            return ID_Any_Modbus_Connection;
        }

        public OzC_AnyModbusConnection()
            : base()
        {
        }

        /// <summary>
        /// The domain and filter are set after base initialisation, so they apply both to newly
        /// created and to loaded instances.
        /// </summary>
        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformInitLoadedOrCreated(createAction);
            this.Domain = "localhost";
            // A connection matches only while it is connected. For example, a disconnected Modbus
            // connection or any OzC_Any connection is left out.
            Condition = x => x is IOzModbusConnection && !(x is OzC_Any) && x.ConnectionState == OzConnectionState.Connected;
        }

        protected override bool IsLogToFile()
        {
            return false;
        }

        public override OzVisibility GetVisiblity()
        {
            return OzVisibility.Visible;
        }

        public static OzC_AnyModbusConnection CreateAnyModbusConnection()
        {
            // If an entry already exists under the key but is of another type, the as cast makes
            // this method return null.
            if (OzConnectionManager.Instance.ContainsKey(ID_Any_Modbus_Connection + "@localhost"))
            {
                return OzConnectionManager.Instance[ID_Any_Modbus_Connection + "@localhost"] as OzC_AnyModbusConnection;
            }
            OzC_AnyModbusConnection anyModbusConnection = new OzC_AnyModbusConnection();
            // This check uses the new object's ID rather than the constant, so the item is added
            // only when nothing is registered under that key either.
            if (!OzConnectionManager.Instance.ContainsKey(anyModbusConnection.ID + "@localhost"))
            {
                OzConnectionManager.Instance.AddProtectedItem(anyModbusConnection);
            }
            return anyModbusConnection;
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            return new List<OzProvidedTabPage>();
        }
    }
}
