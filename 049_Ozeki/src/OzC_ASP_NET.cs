/*
 * Declares the ASP .NET connection type, an OzC that is also an SMS application and monitored. Its
 * display name, icon, description and data contract are set by attributes, and CreatePowers adds
 * five powers by type.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("ASP .NET")]
    [OzA_Icon("ASPNetTypeIcon.svg")]
    [OzA_FormHeader(DescriptionLabel = Desc)]
    [OzA_Description(Description = Desc)]
    [DataContract(Name = "OzC_ASP_Net", Namespace = "Ozeki")]
    public class OzC_ASP_Net : OzC, IOzSMSApplication, IOzMonitored
    {
        private const string Desc = @"You may write a script, that allows you to run .NET code when an SMS message arrives. This script can implement any logic to do various tasks with the incoming messages, and optionally send response SMS messages.";

        public const string ASP_TypeIcon = "ASPNetTypeIcon.svg";

        protected override void CreatePowers()
        {
            // The base powers are created first, and the five below are added after them.
            base.CreatePowers();
            base.CreatePower(typeof(OzPowerFolderListNice));
            base.CreatePower(typeof(OzPowerMessaging_MPM));
            base.CreatePower(typeof(OzPowerMessaging_Odometer));
            base.CreatePower(typeof(OzPowerMessaging_SourcesDestinations));
            base.CreatePower(typeof(OzPowerUninstall));
        }
    }
}
