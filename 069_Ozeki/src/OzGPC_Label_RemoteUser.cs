/*
 * Shows a remote user as a horizontal row made of a connection status LED followed by the user's
 * ID as a label, aligned to the center vertically.
 */
namespace Ozeki {
	public class OzGPC_Label_RemoteUser: OzGPC_List {

		public OzGPC_Label_RemoteUser() {
			this.Orientation = OzListItemType.Horizontal;
			this.ItemDistance = "5px";
			this.CSS.Box.AlignItems = BoxAlignItems.Center;
			this.CSSUpdate();
		}
		
		public OzGPC_Label_RemoteUser(OzC remoteUser): this() {
			var led = new OzGPC_ConnectionStatusIndicationLed(remoteUser);
			var label = new OzGPC_Label(remoteUser.ID);
			this.AddItems(led,label);
			
		}
	}
}
