/*
 * Builds a horizontal chat label for one friend: a type icon, then a list holding a name label and
 * a smaller domain label. Both labels carry a tooltip made of the connection ID with optional
 * address, "@" and the station ID. determineNameAndDomainText picks the texts, and the string
 * overload of createNameLabel may shorten the name and replace the domain. setBold and clearBold
 * restyle the name list after construction, and Dispose releases the child lists and the friend
 * reference.
 */
using Ozeki.Ext.P2P;
using PersonalSecretary;

namespace Ozeki
{
	public class OzGPC_FriendLabel : OzGPC_List
	{
		private OzFriend Friend;
		private OzGPC_List _nameLabel;
		public OzGPC DomainLabel;

		public OzGPC_FriendLabel(OzFriend friend)
		{
			// Friend has to be set before createNameLabel, because determineNameAndDomainText
			// reads both the field and the parameter.
			Friend = friend;
			base.Orientation = OzListItemType.Horizontal;
			AddClass("chatFriend");
			base.ItemDistance = "0px";

			var typeIcon = new OzGPC_FriendTypeIcon(friend);
			Add(typeIcon);
			_nameLabel = createNameLabel(friend);
			Add(_nameLabel);
		}

		public void setBold()
		{
			_nameLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
			_nameLabel.CSSUpdate();
			_nameLabel.Refresh();
		}

		public void clearBold()
		{
			_nameLabel.CSS.Text.RemoveCSS(TextPropertiesEnum.FontWeight);
			_nameLabel.CSSUpdate();
			_nameLabel.Refresh();
		}

		private OzGPC_List createNameLabel(OzFriend friend)
		{
			determineNameAndDomainText(friend, out var friendName, out var friendDomain);
			string text = friend.GetConnectionIDWithOptionalAddress() + "@" + friend.StationID;
			OzGPC label = createNameLabel(friendName, ref friendDomain, text);
			DomainLabel = createDomainLabel(friendDomain, text);
			_nameLabel = new OzGPC_List
			{
				ItemDistance = "0"
			};
			_nameLabel.AddItems(label, DomainLabel);
			return _nameLabel;
		}

		/// <summary>
		/// There are two branches. If Address is set, is not "%" and differs from ConnectionID, the
		/// name is the address, prefixed by Name when Name is not blank, and the domain is the
		/// whole ConnectionID. Otherwise the name is Name, or the username part of ConnectionID,
		/// and the domain is the domain part. In either branch a localhost domain gets "@" plus the
		/// station ID appended; in the second branch this is skipped for this computer's station.
		/// Example: domain "localhost" and station "S2" give "localhost@S2".
		/// </summary>
		private void determineNameAndDomainText(OzFriend friend, out string friendName, out string friendDomain)
		{
			string stationID = friend.StationID;
			if (Friend.Address != Friend.ConnectionID && !string.IsNullOrEmpty(friend.Address) && friend.Address != "%")
			{
				friendName = Friend.Address;
				if (!string.IsNullOrEmpty(Friend.Name) && !string.IsNullOrEmpty(Friend.Name.Trim()))
				{
					friendName = Friend.Name + " (" + friendName + ")";
				}

				friendDomain = Friend.ConnectionID;
				if (CyneTraStrings.GetDomain(Friend.ConnectionID) == "localhost")
				{
					friendDomain = friendDomain + "@" + stationID;
				}

				return;
			}

			friendName = CyneTraStrings.GetUsername(Friend.ConnectionID);
			if (!string.IsNullOrEmpty(Friend.Name) && !string.IsNullOrEmpty(Friend.Name.Trim()))
			{
				friendName = Friend.Name;
			}

			friendDomain = CyneTraStrings.GetDomain(Friend.ConnectionID);
			if (friendDomain == "localhost")
			{
				if (friend.StationID == OzFeatureMyComputer.StationID)
				{
					friendDomain = "localhost";
					return;
				}

				friendDomain = friendDomain + "@" + stationID;
			}
		}

		/// <summary>
		/// "[at]" becomes "@" before the name is split. When the name's own domain equals the
		/// chosen domain, or that domain starts with "http", the label shows only the username and
		/// the domain takes the name's domain part, so an equal domain is not repeated inside the
		/// name.
		/// </summary>
		private OzGPC createNameLabel(string name, ref string domain, string popup)
		{
			if (!string.IsNullOrEmpty(name))
			{
				name = name.Replace("[at]", "@");
				CyneTraStrings.GetUsernameAndDomainAndStation(name, out var username, out var domain2, out var _);
				if (domain2 == domain || domain.StartsWith("http"))
				{
					name = username;
					domain = domain2;
				}
			}

			// The name stays on one line, capped at 120px, and overflowing text ends in an
			// ellipsis.
			var label = new OzGPC_Label(name);
			label.CSS.Text.FontSize = "14px";
			label.CSS.Text.WhiteSpace = TextWhiteSpace.Nowrap;
			label.CSS.Basic.TextOverflow = BasicUITextOverflow.Ellipsis;
			label.CSS.Box.MaxWidth = "120px";
			label.CSS.Box.Overflow = BoxOverflow.Hidden;
			label.CSS.Box.MarginLeft = "6px";
			label.CSSUpdate();
			OzGPCEx_ToolTip.AddToolTip(label, popup);
			return label;
		}

		private OzGPC createDomainLabel(string domain, string popup)
		{
			var label = new OzGPC_LabelShortened(domain, 15);
			label.CSS.Box.MarginLeft = "6px";
			label.CSS.Text.FontSize = "9px";
			label.CSS.Color.ColorStr = "#999";
			label.CSSUpdate();
			OzGPCEx_ToolTip.AddToolTip(label, popup);
			return label;
		}

		/// <summary>
		/// IsDisposed is checked again inside the lock, so two concurrent calls cannot both dispose
		/// the child labels.
		/// </summary>
		public override void Dispose()
		{
			if (base.IsDisposed)
			{
				return;
			}

			lock (SYNC)
			{
				if (base.IsDisposed)
				{
					return;
				}

				disposeFriend();
				disposeFriendLabel();
				disposeDomainLabel();
			}
		}

		private void disposeFriend()
		{
			Friend = null;
		}

		private void disposeFriendLabel()
		{
			if (_nameLabel != null)
			{
				_nameLabel.Dispose();
				_nameLabel = null;
			}
		}

		private void disposeDomainLabel()
		{
			if (DomainLabel != null)
			{
				DomainLabel.Dispose();
				DomainLabel = null;
			}
		}
	}
}
