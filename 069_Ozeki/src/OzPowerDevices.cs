/*
 * Adds an admin-only Devices tab that lists the availabilities recorded for this connection.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Chat devices")]
    [OzA_Icon("OzIcon_social_media/019-laptop-1.svg")]
    [OzA_Description("View the list of devices this user is using. This power adds a tabpage the Details page of the connection. On this tabpage, you will be able to see the copmuters, mobile phones, mini pc's and other devices this user has logged on on. This list is also referred to as the 'Availabilty list' of a user.")]
    [DataContract(Name = "OzPowerDevices", Namespace = "Ozeki")]
    public class OzPowerDevices : OzPower
    {
        /// <summary>
        /// Non-administrators get an empty list, so the tab is never built for them.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            var tabs = new List<OzProvidedTabPage>();
            if (OzUserGroupManager.Instance.IsAdministrator(r.Session.UserID))
                tabs.Add(createTab_Stations());
            return tabs;
        }

        private OzProvidedTabPage createTab_Stations()
        {
            // Keeps only availabilities whose ConnectionID equals ID. The expression is passed to
            // the item manager view, which applies it.
            Expression<Func<OzAvailability, bool>> filter = x => x.ConnectionID == ID;
            var v = new OzGPC_ItemManagerView<OzAvailability>(OzAvailabilityManagerOfClient.Instance, filter, null);
            return new OzProvidedTabPage("Devices", v, "", OzVisibility.AdminOnly, "OzBlueControlButton OzControlButton", false);
        }
    }

}
