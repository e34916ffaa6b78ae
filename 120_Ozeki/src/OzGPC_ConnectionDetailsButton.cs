using System;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki {
	/// <summary>
	/// PLEASE NOTE, THIS IS AN ARCHIVED FUNCTION. YOU SHOULD USE
	/// OzA_Details.
	/// 
	/// Results a link to a Connection's details page, for instance the Connection
	/// is "Modem ozeki_01", the link is - <administrator/connection
	/// Label: Modem ozeki_01"/> or if the link is provided for an app, e.g.: - <administrator/index/other api>.
	/// 
	/// <para>You can provide a name, as second parameter in the constructor or implicitly:
	/// e.g: new OzGPC_ConnectionDetailsButton(connection, "history").</para>
	/// </summary>
	public class OzGPC_ConnectionDetailsButton
		: OzGPC_Button_Details {
		#region - - - - - - Constructors - - - - - -
		/// <summary>
		/// Forwarded to the OzGPC_Button constructor with label 
		/// </summary>
		/// <param name="c"></param>
		public OzGPC_ConnectionDetailsButton(OzManagedItem c, string label) : base(c, label) {
		}
		/// <summary>
		/// Forwarded to the OzGPC_Button constructor without label 
		/// </summary>
		/// <param name="c"></param>
		public OzGPC_ConnectionDetailsButton(OzManagedItem c) : base(c) {
		}
		#endregion - - - - - - Constructors - - - - - -


		#region - - - - - - Button - - - - - -
		/// <summary>
		/// Calls the OzGPC_Button CreateLink(prefix) with link modification option
		/// </summary>
		/// <param name="prefix">the original prefix</param>
		/// <returns></returns>
		protected override string CreateLink(string prefix) {
			// An app-specific link is used only when the prefix names an app whose sitemap has a
			// connection details page; otherwise the prefix becomes "/Connection/".
			string potentialAnswer = returnAppPrefix(prefix);
			if (potentialAnswer != null) {
				return potentialAnswer;
			}
			prefix = "/Connection/";
			return base.CreateLink(prefix);
		}

		private string returnAppPrefix(string prefix) {
			// The control panel prefix never maps to an app.
			if (prefix == "/Control+Panel/") {
				return null;
			}
			OzApp callerApp = findCallerApp(prefix);

			if (callerApp != null && findConnectionDetailsPages(callerApp.AppSitemap) != null) {
				return base.CreateLink(prefix);
			}
			return null;
		}

		private OzApp findCallerApp(string prefix) {
			// The prefix needs at least one character between its two slashes, so "/a/" yields the
			// app name "a".
			if (prefix.Length < 3) {
				return null;
			}
			var appName = prefix.Substring(1, prefix.Length - 2);
			// The URL-decoded name has spaces turned into underscores, so "/My+App/" looks up the
			// name "My_App".
			appName = CyneTraStrings.UrlDecode(appName).Replace(" ", "_");

			var appList= (OzConnectionManager.Instance.Select().Where(c => c is OzApp && c.Name == appName).Query());
            if (appList.Count == 0)
            {
                return null;
            }
            return appList[0] as OzApp;
        }

        private OzGSN findConnectionDetailsPages(OzGSN sitemap) {
			// Looks for the page at Details/DetailsPageName in the app's sitemap, returning null
			// when either level is missing.
			var detailsPageName = OzEntityDescription<OzC>.Get.DetailsPageName;
			var detailsFolder = sitemap.FindChild("Details");
			if (detailsFolder == null) {
				return null;
			}
			return detailsFolder.FindChild(detailsPageName);
		}
		#endregion - - - - - - Button - - - - - -
	}
}
