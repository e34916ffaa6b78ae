/*
 * Registers OzChatGuest as a selectable chat-service type and depends on the P2P feature. Through
 * a lazily created singleton, it adds two fixed guest-accessible sitemap pages. "talk" serves
 * Page_Talk with a multi-page session. "available" serves Page_Availabilty with an empty layout.
 * The per-agent "areyouonline_" pages are added by each OzChatGuest when its config updates, not
 * here.
 */
using OzLogger = Ozeki.OzLogger;


namespace Ozeki
{
	 [Ozeki.OzA_NiceTypeName("Chat guest")]
	 public class OzFeatureChatGuest : OzFeature
	 {
		  public const string Pagename_Talk = "talk";
		  public const string Pagename_Available = "available";
		  public const string Pagename_AreYouOnline = "areyouonline";
		  public OzGSN pageAreYouOnline;

		  private static OzFeatureChatGuest _instance;
		  private static readonly object _sync = new object();

		  protected override void DoInitialize()
		  {
		  }

		  protected override void DoAddSitemapNodes()
		  {
				this.addTalkPage();
				this.addAvailabilityPage();
		  }

		  private void addTalkPage()
		  {
				OzGSN sn = OzSiteMap.Instance.AddChildLayoutType(Pagename_Talk, typeof (Page_Talk), OzSessionType.MultiPage);
				AllowGuestAccess(sn);
		  }

		  private void addAvailabilityPage()
		  {
				// The empty layout makes the response body only the text that Page_Availabilty
				// returns.
				OzGSN sn = OzSiteMap.Instance.AddChild(Pagename_Available, new Page_Availabilty(), OzVisibility.Guest);
				sn.PageLayout = new OzGPL_Empty();
				AllowGuestAccess(sn);
		  }

		  public void AllowGuestAccess(OzGSN gsn)
		  {
				if (!gsn.AllowedUserGroups.ContainsKey(OzUserGroupManager.Instance.GroupGuests.ID))
				{
					 gsn.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupGuests);                 
				}

				if (!gsn.AllowedUserGroups.ContainsKey(OzUserGroupManager.Instance.GroupSystemUsers.ID))
				{
					 gsn.AllowedUserGroups.Add(OzUserGroupManager.Instance.GroupSystemUsers);
				}
		  }
  
        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<OzC_ChatService>.RegisterType(typeof(OzChatGuest));
        }

        /// <summary>
        /// Double-checked locking: the first check skips the lock once the instance exists, and the
        /// second check inside the lock ensures concurrent first callers create only one instance.
        /// </summary>
        public static OzFeatureChatGuest Instance
        {
            get
            {
                if (_instance != null) return _instance;

                lock (_sync)
                {
                    if (_instance != null) return _instance;
                    _instance = new OzFeatureChatGuest();
                    return _instance;
                }
            }
        }


        protected OzFeatureChatGuest()
        {
        }

        protected override OzFeature[] DoGetDependencies()
        {
				return new OzFeature[] { OzFeatureP2P.Instance, };
        }


        protected override void DoStart()
        {
        }

        protected override void DoStop()
        {
        }

	 }




}
