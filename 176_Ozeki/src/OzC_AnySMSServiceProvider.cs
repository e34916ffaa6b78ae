/*
 * Defines an administrator-only connection that stands for whichever SMS network connection a
 * filter picks. PerformInitLoadedOrCreated lets the base class set up first, then sets the domain
 * and the filter predicate. CreateAnySMSConnection looks in OzConnectionManager under the literal
 * key "Any_SMS_Connection@localhost". It returns the instance found there, or else creates,
 * registers and protects a new one. The connection writes no log file and offers no tab pages.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Ozeki
{
    //-----------------------------------------------------------------------------------------//
    //  ANY connections; based on a filter.
    //-----------------------------------------------------------------------------------------//

    [OzA_NiceTypeName("Any SMS connection")]
    [OzA_Icon("OzC_Net_TypeIcon.svg")]
    [System.Runtime.Serialization.DataContract(Name = "OzC_AnySMSServiceProvider", Namespace = "Ozeki")]
    [OzA_Description("This connection is used to select any SMS capable connection that can forward SMS messages to the mobile network.")]
    [OzA_FormHeader(DescriptionLabel = "Any SMS Connection", DescriptionTitle="Please provide the settings you wish to apply to this connection.")]
    public class OzC_AnySMSServiceProvider : OzC_AnyFiltered, IOzSMSNetConnection
    {
        //-----------------------------------------------------------------------------------------//
        //  Init.
        //-----------------------------------------------------------------------------------------//
        public override string CreateName(Type t)
        {
            // This literal matches the first half of the key that CreateAnySMSConnection looks up.
            return "Any_SMS_Connection";
        }

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            // Base setup runs first, so the Domain and Condition assigned below are the ones that
            // remain.
            base.PerformInitLoadedOrCreated(createAction);

            Domain = "localhost";


            // A candidate must implement IOzSMSNetConnection, must not be an OzC_Any, and must
            // report ConnectionState equal to 1; all three tests must hold.
            Condition = x => x is IOzSMSNetConnection && !(x is OzC_Any) && x.ConnectionState == 1;
        }


        //-----------------------------------------------------------------------------------------//
        //  Utils.
        //-----------------------------------------------------------------------------------------//

        protected override bool IsLogToFile()
        {
            return false;
        }

        //-----------------------------------------------------------------------------------------//
        //  Create on demand.
        //-----------------------------------------------------------------------------------------//
        public override OzVisibility GetVisiblity()
        {
            return OzVisibility.AdminOnly;
        }

        public static OzC_AnySMSServiceProvider CreateAnySMSConnection()
        {
            // When an item is registered under this key but is of another type, the "as" cast
            // below returns null.
            if(OzConnectionManager.Instance.ContainsKey("Any_SMS_Connection@localhost"))
            {
                return OzConnectionManager.Instance["Any_SMS_Connection@localhost"] as OzC_AnySMSServiceProvider;
            }

            //
            //  Create connection on the fly.
            //

            OzC_AnySMSServiceProvider anySmsConn = new OzC_AnySMSServiceProvider();
            // The new instance is added and then marked protected only if no entry exists for its
            // ID at "@localhost"; Add must come first because AddProtectedItem receives the same
            // object.
            if(!OzConnectionManager.Instance.ContainsKey(anySmsConn.ID + "@localhost"))
            {
                OzConnectionManager.Instance.Add(anySmsConn);
                OzConnectionManager.Instance.AddProtectedItem(anySmsConn);
            }
            // The new object is returned even when its ID key already existed and it was therefore
            // not registered.
            return anySmsConn;
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            // The empty list gives this connection no tab pages.
            return new List<OzProvidedTabPage>();
        }
    }
}
