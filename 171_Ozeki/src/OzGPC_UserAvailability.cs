/*
 * Builds a horizontal row: an icon on the left, then a vertical column holding a bold name, a note
 * and a button. The constructor creates the parts and stores the link, but the parts are added to
 * the list only on the first IndexB. Callers can therefore restyle the public parts after
 * construction, as Page_AreYouOnline does with the Username colour.
 */
using System;

namespace Ozeki
{
    public class OzGPC_UserAvailability : OzGPC_List
    {
        public OzGPC Icon;
        public OzGPC Username;
        public OzGPC Usernote;
        public OzGPC Button;
        public String Link;

        /// <summary>
        /// Set on the first render so the parts are added only once.
        /// </summary>
        bool added;

        public OzGPC_UserAvailability(String username, String usernote, String buttonLink, String buttonText, String icon = "/Help/Ozeki3D.svg", OzTargetPage linkTarget= OzTargetPage._blank )
        {
            this.Orientation = OzListItemType.Horizontal;
            this.ItemDistance = "8px";

            createIcon(icon);
            createUserName(username);
            createUsernote(usernote);
            createButton(buttonText);
            Link = buttonLink;
        }

        OzGPC createIcon(String icon)
        {
            this.Icon = new OzGPC_Image(icon);
            this.Icon.CSS.Box.Width = "80px";
            this.Icon.CSSUpdate();
            return this.Icon;
        }
        OzGPC createUserName(String username)
        {
            this.Username = new OzGPC_Label(username);
            this.Username.CSS.Text.FontWeight = OzFontWeight.Bolder;
            this.Username.CSS.Box.MarginTop = "6px";
            this.Username.CSSUpdate();
            return this.Username;
        }
        OzGPC createUsernote(String usernote)
        {
            this.Usernote = new OzGPC_Label(usernote); ;
            return this.Usernote;
        }

        OzGPC createButton(String buttonText)
        {
            this.Button = new OzGPC_Button(buttonText);
            this.Button.Class = "OzBlueControlButton OzControlButton";
            return this.Button;

        }
        /// <summary>
        /// Reads Link at render time, so a Link assigned after construction still applies. An empty
        /// link wraps the button in a plain container instead of a hyperlink.
        /// </summary>
        OzGPC createLink()
        {
            String linkRef = this.Link;
            OzGPC gpc;
            if (String.IsNullOrEmpty(linkRef))
            {
                gpc = new OzGPC_Container(this.Button);
            }
            else
            {
                gpc = new OzGPC_Hyperlink(linkRef, this.Button);
            }
            gpc.CSS.Box.MarginTop = "6px";
            gpc.CSS.Text.TextDecoration = TextDecoration.None;
            gpc.CSSUpdate();
            return gpc;
        }

        /// <summary>
        /// Later renders reuse the parts already added.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if (!added)
            {
                added = true;
                addItemsToList();
            }
            base.IndexB(r);
        }

        void addItemsToList()
        {
            Add(Icon);

            OzGPC_List contentListContainer = new OzGPC_List();
            contentListContainer.Orientation = OzListItemType.Vertical;
            contentListContainer.ItemDistance = "3px";
            contentListContainer.Add(Username);
            contentListContainer.Add(Usernote);
            contentListContainer.Add(createLink());
            Add(contentListContainer);
        }
    }
}
