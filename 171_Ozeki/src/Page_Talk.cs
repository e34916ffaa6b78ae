/*
 * Serves the visitor's chat page. Each request first derives the visitor alias from "you", or from
 * the session ID when "you" is missing or empty, and drops the cached window if the alias changed.
 * It then resolves the guest connection from "me" and the configured agent friend, and shows
 * either the conversation or a "not open" page. Building the window marks the visitor as
 * connected, ensures a friendship, and finds or creates the conversation between the agent and the
 * visitor. UserGuestC and AutoFriend are cached once found, so later requests ignore a different
 * "me".
 */
using System;
using System.Security;
using System.Text;

using OzGPC = Ozeki.OzGPC;
using OzGPC_Container = Ozeki.OzGPC_Container;
using OzC = Ozeki.OzC;
using OzFriend = Ozeki.OzFriend;
using OzPowerGUIAccess = Ozeki.OzPowerGUIAccess;
using OzHttpRequestParams = Ozeki.OzHttpRequestParams;
using OzHttpRequestParamsBasic = Ozeki.OzHttpRequestParamsBasic;
using OzIDItem = Ozeki.OzIDItem;
using OzHttpSession = Ozeki.OzHttpSession;
using OzChatGuest = Ozeki.OzChatGuest;
using OzPowerAccount = Ozeki.OzPowerAccount;
using OzAvailabilityManagerOfClient = Ozeki.OzAvailabilityManagerOfClient;
using OzAvailability = Ozeki.OzAvailability;
using OzFriendshipManagerOfClient = Ozeki.OzFriendshipManagerOfClient;
using OzConnectionManager = Ozeki.OzConnectionManager;
using OzFriendManagerOfClient = Ozeki.OzFriendManagerOfClient;


namespace Ozeki
{
    public class Page_Talk : OzGPC_Container, IOzSessionGPC
    {
		  OzChatGuest UserGuestC;
		  OzFriend AutoFriend;
		  String VisitorAlias;
		  OzGPC userNotFound;
		  OzGPC conversationWindow;


		  bool identifyChatUsers(OzHttpRequestParams r)
		  {
				if (!identifyChatUser_UserGuestC(r))
				{
					 return false;
				}

				if (!identifyChatUser_AutoFriendC(r))
				{
					 return false;
				}

				return true;
		  }

		  /// <summary>
		  /// Matches only OzChatGuest connections with that ID. On first success it also attaches
		  /// the HTTP session to the guest's GUI access power and sets the session's UserID to the
		  /// guest's ID.
		  /// </summary>
		  bool identifyChatUser_UserGuestC(OzHttpRequestParams r)
		  {
				if (UserGuestC != null)
				{
					 return true;
				}

				if (!r.RequestParamList.ContainsKey(OzChatGuest.HttpRequestParam_ChatUserID))
				{
					 return false;
				}

				String uid = r.RequestParamList[OzChatGuest.HttpRequestParam_ChatUserID];
				if (String.IsNullOrEmpty(uid))
				{
					 return false;
				}

				var guests = OzConnectionManager.Instance.Select().Where(x => x.ID == uid && x is OzChatGuest).Query();
				if (guests.Count == 0)
				{
					 return false;
				}

				UserGuestC = guests[0] as OzChatGuest;

            UserGuestC.PowerHost.GetPower<OzPowerGUIAccess>().ConnectSession(r.Session.ID);
            r.Session.UserID = UserGuestC.ID;


				return true;
		  }

		  bool identifyChatUser_AutoFriendC(OzHttpRequestParams r)
		  {
				if (AutoFriend != null)
				{
					 return true;
				}

				// Same lookup as OzChatGuest.identify_AutoFriend: the known friend with the
				// configured ID, or a new OzFriend carrying only the ConnectionID.
				String uid = UserGuestC.ConfigOfImpl.AutoFriendship.Friend;
				if (String.IsNullOrEmpty(uid))
				{
					 return false;
				}

				var friendList = OzFriendManagerOfClient.Instance.Select().Where(x => x.ID == uid).Query();
				if (friendList.Count > 0)
				{
					 AutoFriend = friendList[0];
				}
				else
				{
					 AutoFriend = new OzFriend();
					 AutoFriend.ConnectionID = uid;
				}

				return true;
		  }


		  bool isKnownVisitorAlias(OzHttpRequestParams r)
		  {
				String VisitorAlias = r.Session.ID;
				if (r.RequestParamList.ContainsKey(OzChatGuest.HttpRequestParam_ChatVisitorAlias))
				{
					 String VisitorAliasProposal = r.RequestParamList[OzChatGuest.HttpRequestParam_ChatVisitorAlias];

					 if (!String.IsNullOrEmpty(VisitorAliasProposal))
					 {
						  VisitorAlias =
								VisitorAliasProposal
								 .Replace("(", "")
								 .Replace(")", "")
								 .Replace("[", "")
								 .Replace("]", "")
								 .Replace(" ","")
								;

						  VisitorAlias = VisitorAlias + "🌐guest";
					 }
				}

				bool dummy = this.VisitorAlias == VisitorAlias;
				this.VisitorAlias = VisitorAlias;
				return dummy;
		  }


		  /// <summary>
		  /// Tab events rebuild the visitor friend from UserGuestC, so they rely on IndexB having
		  /// already resolved it.
		  /// </summary>
		  public void BrowserTab_Connected(OzHttpSession session, string url, string browserTabID)
		  {
				OzFriend friendVisitor = OzFriend.CreateFromC(UserGuestC);
				friendVisitor.Address = VisitorAlias;

				updateVisitorAvailability(friendVisitor, OzConnectionState.Connected);
		  }

		  public void BrowserTab_Disconnected(OzHttpSession session, string url, string browserTabID)
		  {
				OzFriend friendVisitor = OzFriend.CreateFromC(UserGuestC);
				friendVisitor.Address = VisitorAlias;
				updateVisitorAvailability(friendVisitor, OzConnectionState.Disconnected);
		  }

        public void Session_Constructed(OzHttpRequestParamsBasic request)
        {
            
        }

        public void Session_Destroyed(string sessionID)
        {
        }

		  /// <summary>
		  /// Clearing conversationWindow makes a later successful request build a new conversation
		  /// window. The page is refreshed only when the content actually changes.
		  /// </summary>
		  void createUserNotFoundPage(OzHttpRequestParams r)
		  {
				conversationWindow = null;
				if (userNotFound == null)
				{
					 userNotFound = createUserNotFoundGPC();
					 userNotFound.CSS.Box.Width = "100%";
					 userNotFound.CSS.Box.Height = "100%";
					 userNotFound.CSSUpdate();
				}

				if (Content == userNotFound)
				{
					 return;
				}

				Content = userNotFound;
				this.Refresh();
		  }
		  OzGPC createUserNotFoundGPC()
		  {
				StringBuilder sb = new StringBuilder();
				sb.Append("<center>");
				sb.Append("<img src='/Help/Ozeki3D.svg'><BR>");
				sb.Append("<h1>Guest chat is not open</h1>");
				sb.Append("The operator is not available.<BR><BR>");
                sb.Append("<a href='http://www.ozekichat.example'>www.ozekichat.example</a><BR>");
                sb.Append("</center>");

				return new OzGPC_HtmlRaw(sb.ToString());
		  }

		  /// <summary>
		  /// The alias check runs first so that resetConversation clears the old window before
		  /// findOrCreateConversationWindow decides whether to build one.
		  /// </summary>
		  public override void IndexB(OzHttpRequestParams r)
		  {
				if (!isKnownVisitorAlias(r))
				{
					 resetConversation();
				}

				if (identifyChatUsers(r))
				{
					 findOrCreateConversationWindow(r);
				}
				else
				{
					 createUserNotFoundPage(r);
				}

				base.IndexB(r);
		  }


		  void findOrCreateConversationWindow(OzHttpRequestParams r)
		  {
				if (conversationWindow == null)
				{
					 conversationWindow = createConversationWindow(r);
					 conversationWindow.CSS.Box.Width = "100%";
					 conversationWindow.CSS.Box.Height = "100%";
					 conversationWindow.CSSUpdate();
				}

				if (Content == conversationWindow)
				{
					 return;
				}

				Content = conversationWindow;
				this.Refresh();
		  }

		  void resetConversation()
		  {
				conversationWindow = null;
		  }

		  OzGPC createConversationWindow(OzHttpRequestParams r)
		  {
				// The visitor friend's address is the alias, so each alias gets its own
				// conversation with the agent.
				OzFriend friendVisitor = OzFriend.CreateFromC(UserGuestC);
				friendVisitor.Address = VisitorAlias;

				updateVisitorAvailability(friendVisitor, OzConnectionState.Connected);
				setupFriendship(friendVisitor, AutoFriend);

				OzConversation conversation = OzConversationManagerLocal.Instance.FindOrCreateConversation(new OzFriend[] { AutoFriend, friendVisitor });

            OzGPC_Conversation conversationGPC = new OzGPC_Conversation(friendVisitor, conversation, "", new OzConversationConfig()
                {
                    FlagHasHeader = true,
                });
				return conversationGPC;
		  }

		  OzAvailability updateVisitorAvailability(OzFriend friendVisitor, OzConnectionState connectionState)
		  {
				OzAvailability A = new OzAvailability(friendVisitor);
				if (connectionState == OzConnectionState.Connected)
				{
					 A.SetConnected();
				}
				else
				{
					 A.SetDisconnected();
				}
				A.StationID = OzFeatureMyComputer.StationID;
				A.RSAPublicKey = OzFeatureEncryption.RSAKey.PublicKey;

				bool newItemCreated, statusChanged;
				OzAvailabilityManagerOfClient.Instance.UpdateAvailability(A, out newItemCreated, out statusChanged);

				return A;
		  }

		  void setupFriendship(OzFriend friendVisitor, OzFriend AutoFriend)
		  {
				if (friendshipExists(friendVisitor, AutoFriend))
				{
					 return;
				}

				UserGuestC.PowerHost.GetPower<OzPowerAccount>().Account.SendFriendshipRequest(AutoFriend);
		  }

		  bool friendshipExists(OzFriend friendVisitor, OzFriend AutoFriend)
		  {
				bool dummyWasCreated;
				OzFriendshipManagerOfClient.Instance.FindOrCreateFriendship(friendVisitor, AutoFriend, out dummyWasCreated);
				return (dummyWasCreated == false);
		  }


		  public Page_Talk()
		  {
				CSS.Box.Height = "100%";
				CSS.Box.Width = "100%";
				CSSUpdate();

				// Lets Refresh push content changes to an open browser tab.
				SocketLinkEnabled = true;
		  }

        public override void Dispose()
        {
            base.Dispose();
        }


    }
}
