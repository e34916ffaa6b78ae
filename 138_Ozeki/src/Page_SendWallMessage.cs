/*
 * A page for posting a message to the wall through the web. It wraps a send-message control styled
 * as a full page. Each time it is constructed, it grants or removes guest access to the
 * "PostToWall" site map node according to the PostMessageEnabled setting.
 */
namespace Ozeki
{
    public class Page_SendWallMessage : OzGPC_List
    {
        public const string PageName_PostMessageToWallThroughWeb = "Post";

        /// <summary>
        /// Chains to the other constructor with a new send-message control.
        /// </summary>
        public Page_SendWallMessage() : this(new OzGPC_SendWallMessage())
        {
            OzGPC.LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }

        public Page_SendWallMessage(OzGPC_SendWallMessage sendMessage) : base()
        {
            OzGSNRequest req = new OzGSNRequest(null, "PostToWall");
            // FindPage takes the request by ref; when it finds no node, the access change below is
            // skipped.
            OzGSN gsn = OzSiteMap.Instance.FindPage(ref req);

            OzGPC_SendWallMessage res = sendMessage;
            res.IsPostToWallPage = true;
            res.CSS.Box.Padding = "15px";
            res.CSS.Box.Width = "100%";
            res.CSSUpdate();
            res.CancelButton.CSS.Box.Display = BoxDisplay.Contents;
            res.CancelButton.CSSUpdate();

            if (gsn != null)
            {
                if (OzAppSMSWall.SMSWallConfig.ModerationConfig.PostMessageEnabled)
                {
                    gsn.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupGuests);
                }
                else
                {
                    gsn.AllowedUserGroups.Remove(OzUserGroupManager.Instance.GroupGuests);
                }
            }

            Add<OzGPC_SendWallMessage>(res);
            OzGPC.LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }
    }
}
