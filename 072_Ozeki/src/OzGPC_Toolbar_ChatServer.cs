/*
 * Builds the chat server toolbar, passing an image file name and any right-hand content to the
 * base toolbar. It adds six icon buttons (Home, Domains, Users, Smart devices, Events, Advanced)
 * in groups split by separators, and every button gets the same page link. A station ID display is
 * then set as the right-hand content from a background job.
 */
using System;
using OzDev.GUI.HTML51;
using OzDev.GUI.OzGSM;
using OzDev.GUI.OzIcon;
using OzDev.IO;

namespace Ozeki
{
    public class OzGPC_Toolbar_ChatServer : OzGPC_Toolbar
    {
        public OzGPC_Toolbar_ChatServer(OzApp app, OzGPC rightContent = null) : base(rightContent, "OzAppIM_image.svg")
        {
            // For an app named "Chat" this gives "/Chat".
            String pageLink = "/" + app.AppName;

            AddIcon("Home", new OzGPC_ToolbarButton("Home.svg", "Home", "Setup your P2P messaging network"), false, false, pageLink);
            AddSeparator();
            AddIcon("Domains", new OzGPC_ToolbarButton("OzIcon_web_hosting/044-globe.svg", "Domains", "View the chat domains on you server"), false, false, pageLink);
            AddIcon("Users", new OzGPC_ToolbarButton("TwoUsers_top_menu.svg", "Users", "View the chat users in your messaging network"), false, false, pageLink);
            AddIcon("Smart devices", new OzGPC_ToolbarButton("SmartDevices_toolbar.svg", "Devices", "Computers, mobile phones, tablets, laptops, IoT devices"), false, false, pageLink);

            AddSeparator();

            AddIcon("Events", new OzGPC_ToolbarButton("Page_Events_icon.svg", "Events"), false, false, pageLink);

            AddSeparator();
            AddIcon("Advanced", new OzGPC_ToolbarButton("OzGPC_SmartWelcome_Cog.svg", "Advanced", "Advanced"), false, false, pageLink);

            // The right-hand content is set inside a named job on the background CPU runner, so
            // the constructor does not wait for the station ID display to be built.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzGPC_Toolbar_ChatServer/SetRightContent", () => {
                SetRightContent(sationIDDisplay());
            });
        }

        /// <summary>
        /// Creates a new station ID display on each call.
        /// </summary>
        private OzGPC sationIDDisplay()
        {
             return new OzGPC_StationID_DisplayForToolbar();
        }

    }
}
