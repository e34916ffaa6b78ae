/*
 * Builds the bulk messenger's toolbar: a Home button, then buttons for addresses, message
 * templates and connections, then a Send button, with separators between the groups.
 */
#region

#endregion

namespace Ozeki
{
    /// <summary>
    ///     Toolbar used by the <see cref="FenreRaBulkMessenger" />'s UI content.
    /// </summary>
    public class OzGPC_ToolbarForBulkMessenger : OzGPC_Toolbar
    {
        public OzGPC_ToolbarForBulkMessenger(OzApp app, OzGPC rightContent = null)
            : base(rightContent, "OzAppDialer_image.svg", true)
        {
            // Every button links relative to the app's own path; for example, an AppName of
            // Messenger gives a base of /Messenger.
            var baseHref = "/" + app.AppName;
            AddIcon("Home", new OzGPC_ToolbarButton("Home.svg", "Home"),
                false, false, baseHref, OzTargetPage._self);
            AddSeparator();

            AddIcon("Addressbook", new OzGPC_ToolbarButton("addressbook_Standard_mini.svg", "Addresses"),
                true, false, baseHref, OzTargetPage._self);
            AddIcon("Message templates", new OzGPC_ToolbarButton("Envelope_top_menu.svg", "Messages"),
                true, false, baseHref, OzTargetPage._self);
            AddIcon("Connections", new OzGPC_ToolbarButton("PowerCord_top_menu.svg", "Connect"),
                true, false, baseHref, OzTargetPage._self);
            AddSeparator();
            AddIcon("Send", new OzGPC_ToolbarButton("RunJobs_top_menu.svg", "Send"),
                true, false, baseHref, OzTargetPage._self);
        }
    }
}
