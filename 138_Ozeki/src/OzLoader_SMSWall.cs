/*
 * Registers the SMS wall app. The type and feature hooks do nothing, while CreateApps marks the
 * app as desktop-installable under a Messaging start-menu subfolder and installs it if it is not
 * yet installed.
 */
using Ozeki.Gui.InspectorModels;
using System;

namespace Ozeki
{
    public class OzLoader_SMSWall : OzLoader
    {
        public override void CreateTypes(Object context)
        {
        }

        public override void CreateFeatures(Object context)
        {
        }

        public override void CreateApps(Object context)
        {
            OzAppSMSWall.Instance.CanInstallOnDesktop = true;
            OzAppSMSWall.Instance.StartmenuSubfolder = "Messaging";
            OzAppMan_Installed.Instance.InstallIfNotInstalled(OzAppSMSWall.Instance);
        }
    }
}
