/*
 * A header showing the user's name next to a 60px add-friend search block, nested as holder,
 * container, then the name label and search block. IndexB takes the container out for the embedded
 * browser and puts it back for other sessions. As a result the same instance renders with or
 * without the name row depending on each request's session. Dispose releases the three held child
 * lists once, under the SYNC lock.
 */
using System.Collections.Generic;

namespace Ozeki {
	public class OzGPC_ChatUserStatusHeader : OzGPC_List {
		private OzFriend _user;
		private OzGPC_List _headerAndContent;
		private OzGPC_List _headerContainer;
		private OzGPC_ChatSearch _chatUserAddFriend;

		public OzGPC_ChatUserStatusHeader(OzFriend user) {
			_user = user;
			Class = "main";

			// Create header holder
			_headerAndContent = new OzGPC_List {
				Orientation = OzListItemType.Horizontal,
				ItemDistance = "0",
			};

			// Create username header
			OzGPC_Label headerUserName = new OzGPC_Label(_user.GetName()) {
				Class = "full-header"
			};

			// Create add new friend block
			_chatUserAddFriend = new OzGPC_ChatSearch(_user, true, false);
			// Margin and width are set on the search block so it sits at a fixed size beside the
			// name label inside the horizontal container.
			_chatUserAddFriend.CSS.Box.MarginLeft = "0px";
			_chatUserAddFriend.CSS.Box.Width = "60px";
			_chatUserAddFriend.CSSUpdate();

			// Create container for header and add content items
			_headerContainer = new OzGPC_List {
				Orientation = OzListItemType.Horizontal,
			};
			_headerContainer.CSS.Box.Width = "100%";
			_headerContainer.CSSUpdate();

			// Add header and add user elements to container
			_headerContainer.Add(headerUserName);
			_headerContainer.Add(_chatUserAddFriend);

			// Add container to holder
			_headerAndContent.Add(_headerContainer);


			//Add holder to this
			Add(_headerAndContent);
		}

		protected override List<OzHtmlHead> HeadElements() {
			List<OzHtmlHead> lst = base.HeadElements();
			lst.Add(new OzHtmlHead_CSS("ChatUserStatusHeader.css"));
			return lst;
		}

		public override void IndexB(OzHttpRequestParams r) {
			if (r.Session.IsOurEmbeddedBrowser()) {
				_headerAndContent.Remove(_headerContainer, true);
			} else {
				// The Contains check keeps repeated renders in a normal browser from adding the
				// container a second time.
				if (!_headerAndContent.Contains(_headerContainer)) {
					_headerAndContent.Add(_headerContainer);
				}
			}
			base.IndexB(r);
		}

		/// <summary>
		/// IsDisposed is checked again inside the lock, so a second thread that waited on SYNC
		/// returns instead of disposing the children twice.
		/// </summary>
		public override void Dispose() {
			if (IsDisposed)
				return;
			lock (SYNC) {
				if (IsDisposed)
					return;

				// Each field is set to null after disposal so later code in this class finds no
				// disposed child.
				if (_headerAndContent != null) {
					_headerAndContent.Dispose();
					_headerAndContent = null;
				}
				if (_headerContainer != null) {
					_headerContainer.Dispose();
					_headerContainer = null;
				}
				if (_chatUserAddFriend != null) {
					_chatUserAddFriend.Dispose();
					_chatUserAddFriend = null;
				}
				base.Dispose();
			}
		}
	}
}
