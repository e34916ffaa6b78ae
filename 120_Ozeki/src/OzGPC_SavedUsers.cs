/*
 * Builds a login page that lists saved accounts. The constructor fills the model with the title,
 * logo, version, read-more and status parts. Each IndexB call rebuilds the account list from the
 * session before the base class handles the request. Stored usernames are read from persistent
 * session keys numbered 1 up to the stored count. Missing entries are forgotten, and the remaining
 * tiles are sorted by username text in descending order, with an "Other account" tile appended.
 * Every public property passes straight through to the model, and Dispose releases each part once
 * under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Ozeki;

namespace Ozeki
{
	using Ozeki.Common;

	[OzA_Model(typeof(OzGPC_SavedUsers_Model), "SavedUsers.html")]
	class OzGPC_SavedUsers: OzGPC
	{
		/// <summary>
		/// Suffix placed between "StoredUser_" and the index in session key names, and also passed
		/// to Page_Login's count and forget calls.
		/// </summary>
		private readonly string _sessionVarPostFix;

		/// <summary>
		/// The cast uses as, so this is null when the base model has another type, and the
		/// properties below then dereference null.
		/// </summary>
		private OzGPC_SavedUsers_Model Model => base.Model as OzGPC_SavedUsers_Model;

        /// <summary>
        /// loginProgress becomes StatusIndication, and sessionVarPostFix selects which stored-user
        /// keys are read.
        /// </summary>
        public OzGPC_SavedUsers(OzGPC loginProgress, string sessionVarPostFix)
		{
			_sessionVarPostFix = sessionVarPostFix;
			string logoUrl = OzGPC_Login.GetLogoUrl();

			Title = createTitle(logoUrl);
			Logo = createLogo(logoUrl);
			DisplayURL = createDisplayUrl();
			Version = getVersionHtml();
			ReadMore = OzGPC_Login.CreateReadMoreLine();
			StatusIndication = loginProgress;
		}

		private OzGPC createTitle(string logoUrl)
		{
			OzGPC_Image logoimg = new OzGPC_Image(logoUrl);
			logoimg.AddClass("savedusers-logo-mini");
			OzGPC_Label ozl = new OzGPC_Label(Labeling.BrandNameLabeled);
			ozl.AddClass("savedusers-titlelbl");
			ozl.Color = OzColor.Red;
			OzGPC_Label ozl2 = new OzGPC_Label(Labeling.ProductNameLabeled);
			ozl2.AddClass("savedusers-titlelbl");
			// Brand and product labels stack vertically 15px apart, and that pair then sits under
			// the mini logo in a second vertical list.
			OzGPC_List desclist = new OzGPC_List()
			{
				Orientation = OzListItemType.Vertical,
				ItemDistance = "15px"
			};

			desclist.Add(ozl);
			desclist.Add(ozl2);

			OzGPC_List alllist = new OzGPC_List()
			{
				Orientation = OzListItemType.Vertical,
				ItemDistance = "15px"
			};
			alllist.Add(logoimg);
			alllist.Add(desclist);

			return alllist;
		}
		private OzGPC createLogo(string logoUrl)
		{
			OzGPC logoimg = new OzGPC_Image(logoUrl);
			logoimg.CSS.Box.MaxWidth = "150px";
			logoimg.CSS.Box.MaxHeight = "150px";
			logoimg.CSSUpdate();
			return logoimg;
		}
		private OzGPC createDisplayUrl()
		{
			return new OzGPC_Null();
		}
		private string getVersionHtml()
		{
			return "Version: " + OzFeatureMyComputer.MasterVersion;
		}

		public override void IndexB(OzHttpRequestParams r)
		{
			// The list is rebuilt before the base call, so each request reflects the session's
			// current stored users.
			updateSavedUserList(r);
			base.IndexB(r);
		}

		private void updateSavedUserList(OzHttpRequestParams r)
		{
			OzGPC_List finallist = new OzGPC_List();
			finallist.Orientation = OzListItemType.Horizontal_Flex;
			finallist.ItemDistance = "10px";
			finallist.CSSUpdate();

			OzHttpSession s = r.Session;
			int count = Page_Login.GetStoredUserCount(s, _sessionVarPostFix);
			List<OzGPC_UserSelect> list = new List<OzGPC_UserSelect>();
			// Indices are 1-based, so with count 3, x takes 1, 2, 3. A count of 0 or less adds no
			// saved tiles, only the Other account tile.
			for (int x = 1; x < count + 1; x++)
			{
				OzGPC_UserSelect useritem = createGPCforSavedUser(s, x);
				if (useritem != null)
				{
					list.Add(useritem);
				}
			}
			// Uses the default string comparer in descending order, so "bob" comes before "alice".
			List<OzGPC_UserSelect> sorted = list.OrderByDescending(x => OzGPC_Label.GetLabelTextOfGPC(x.Username)).ToList();

			finallist.AddRange(sorted);
			finallist.Add(createGPCforNewUser(s));
			SavedUserList = finallist;
		}
		private OzGPC_UserSelect createGPCforSavedUser(OzHttpSession s, int x)
		{
			// For postfix "A" and x 2, the key is "StoredUser_A2".
			string n = "StoredUser_" + _sessionVarPostFix + x;
			// A missing key makes Page_Login forget that index and returns null, which
			// updateSavedUserList skips.
			if (!s.TryGetPersistentSessionData(n, out string username))
			{
				Page_Login.ForgetSavedUser(s, x, _sessionVarPostFix);
				return null;
			}
			// The username is URL-encoded into the forget link, and a random no-cache string is
			// appended.
			string forgetUrl = "?a=Login&userforget=" + CyneTraStrings.UrlEncode(username) + CyneTraStrings.NoCacheRandomString();

			OzGPC_Hyperlink forgetcol = new OzGPC_Hyperlink(forgetUrl, "Forget this user");
			forgetcol.CSS.Color.Color = OzColor.Gray;
			forgetcol.CSSUpdate();

			OzGPC_UserSelect ozs = new OzGPC_UserSelect(username, "", "Login", "user.svg", OzTargetPage._self);
			ozs.Icon = new OzGPC_Null();
			ozs.Button.JS.InitScript(OzScriptType.OnClick, null);
			// The script posts the chosen user through LoginFormPost, then calls preventDefault
			// and returns false so the browser does not follow the button's own action.
			ozs.Button.JS.Script.OnClick.Function.Custom = createOnClickFunction(username) + " event.preventDefault(); return false;";
			ozs.Button.JS.Script.OnClick.Function.SendDefault = false;
			ozs.Usernote = forgetcol;
			ozs.CSS.Box.Width = "250px";
			ozs.CSSUpdate();
			return ozs;
		}
		private OzGPC createGPCforNewUser(OzHttpSession s)
		{
			// The username slot is replaced by OzGPC_Null below. A gray button class and a top
			// border with margin and padding mark this tile off from the saved users.
			OzGPC_UserSelect ozs = new OzGPC_UserSelect("Other account", "Add another account", "Other account", "/Help/Ozeki3D.svg", OzTargetPage._self);
			ozs.Username = new OzGPC_Null();
			ozs.Icon = new OzGPC_Null();
			ozs.Usernote.CSS.Color.Color = OzColor.Gray;
			ozs.Usernote.CSSUpdate();
			ozs.Button.Class = "OzGrayControlButton OzControlButton";
			ozs.Button.JS.InitScript(OzScriptType.OnClick, null);
			ozs.Button.JS.Script.OnClick.Function.Custom = createOnClickFunctionOther() + " event.preventDefault(); return false;";
			ozs.Button.JS.Script.OnClick.Function.SendDefault = false;
			ozs.CSS.Box.Width = "200px";
			ozs.CSS.Box.MarginTop = "16px";
			ozs.CSS.Box.PaddingTop = "10px";
			ozs.CSS.Border.Top = "1px solid lightgray";
			ozs.CSSUpdate();
			return ozs;
		}

		private string createOnClickFunction(string storedUserID)
		{
			// The username is URL-encoded before it is placed inside the single-quoted userselect
			// value.
			return "LoginFormPost('/?a=Login', { userselect: '" + CyneTraStrings.UrlEncode(storedUserID) + "'});";
		}
		private string createOnClickFunctionOther()
		{
			// Posts formselect LoginForm instead of a user, asking the login page for its plain
			// form.
			return "LoginFormPost('/?a=Login', { formselect: 'LoginForm'});";
		}

		public OzGPC Title { get => Model.Title; set => Model.Title = value; }
		public OzGPC Logo { get => Model.Logo; set => Model.Logo = value; }
		public OzGPC SavedUserList { get => Model.SavedUserList; set => Model.SavedUserList = value; }
		public OzGPC DisplayURL { get => Model.DisplayURL; set => Model.DisplayURL = value; }
		public string Version { get => Model.Version; set => Model.Version = value; }
		public OzGPC ReadMore { get => Model.ReadMore; set => Model.ReadMore = value; }
		public OzGPC StatusIndication { get => Model.StatusIndication; set => Model.StatusIndication = value; }

		/// <summary>
		/// Outer IsDisposed check avoids the lock once disposed, and the inner check stops a thread
		/// that waited on SYNC. Each part is disposed and set to null through its property, which
		/// clears the model, before base.Dispose runs inside the lock.
		/// </summary>
		public override void Dispose()
		{
			if (IsDisposed) { return; }
			lock (SYNC)
			{
				if (IsDisposed) { return; }
				if (Title != null)
				{
					Title.Dispose();
					Title = null;
				}
				if (Logo != null)
				{
					Logo.Dispose();
					Logo = null;
				}
				if (SavedUserList != null)
				{
					SavedUserList.Dispose();
					SavedUserList = null;
				}
				if (DisplayURL != null)
				{
					DisplayURL.Dispose();
					DisplayURL = null;
				}
				if (ReadMore != null)
				{
					ReadMore.Dispose();
					ReadMore = null;
				}
				if (StatusIndication != null)
				{
					StatusIndication.Dispose();
					StatusIndication = null;
				}
				base.Dispose();
			}
		}
	}
}
