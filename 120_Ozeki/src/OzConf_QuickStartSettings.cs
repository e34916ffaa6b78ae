/*
 * Stores which page the web GUI opens on at startup and turns that choice into a URL redirect.
 * When an update arrives and AppName is set, UrlRedirection builds the app's Home URL from the
 * encoded name. For the Home choice it removes any redirect from that URL. For QuickStart it sends
 * that URL permanently to the QuickStart page. Without an AppName, the update goes to the base
 * class's normal handling.
 */
using System;


namespace Ozeki
{
    [Serializable]
	[System.Runtime.Serialization.DataContract(Name = "OzConf_QuickStartSettings", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Configure your home screen.")]
	public class OzConf_QuickStartSettings : OzConf, IOzUpdateNotification
	{
        public static string ConfigurationName = "Home settings";

		[System.Runtime.Serialization.DataMember]
        [OzA_Form("DisplayPage", TabPage = "General", GroupBox = "Welcome page",
                    Label = "Home page",
                    Type = typeof(OzGPC_ComboBox_Enum<OzPageType>),
                    Description = "The welcome page is the first page explaining the application features, for new users. \r\n                The Quick start is the dashboard, that helps you control the software. Please select which page\r\n                should be your home page on application startup.", Order = -1)]
		public OzPageType DisplayPage { get; set; }
		public string AppName;

        public OzConf_QuickStartSettings() : base()
		{
			// The default is the welcome page, so no redirect is made until QuickStart is chosen.
			DisplayPage = OzPageType.Home;
		}

        public void UrlRedirection()
        {
            try
            {
                // Returns early while the web GUI does not exist yet, because there is nowhere to
                // register a redirect.
                if (OzWebserverGui.Instance.Gui == null)
                    return;

                if (string.IsNullOrEmpty(AppName))
                    return;

                // The URL-encoded app name is the first path segment. The source URL is that
                // segment, a slash, and the display name of the Home page type.
                string baseUrl = OzHttpUtility.UrlEncode(AppName);
                if (string.IsNullOrEmpty(baseUrl))
                    return;

                string urlFrom = baseUrl + "/" + OzA_NiceTypeName.Get(OzPageType.Home);

                // Page types other than Home and QuickStart leave any existing redirect as it is.
                switch (DisplayPage)
                {
                    case OzPageType.Home:
                        OzWebserverGui.Instance.Gui.RemoveRedirection(urlFrom);
                        break;

                    case OzPageType.QuickStart:
                        string urlTo = baseUrl + "/" + OzA_NiceTypeName.Get(OzPageType.QuickStart);
                        // Uses HTTP 301, so browsers treat the move from Home to QuickStart as
                        // permanent.
                        OzWebserverGui.Instance.Gui.Redirect(urlFrom, urlTo, OzHttpRedirectType.HRT_301);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the settings update still goes ahead.
                OzLoggerAdvanced.LogException(ex, "An error occured ");
            }
        }

        protected override bool HandleOnUpdated(OzUpdateEventType type)
        {
            // With no AppName there is no URL to redirect, so the base class handles the update.
            // Otherwise the redirect is refreshed and the update is reported as handled without
            // calling the base.
            if (string.IsNullOrEmpty(AppName))
                return base.HandleOnUpdated(type);

            UrlRedirection();
            return true;
        }
	}
}
