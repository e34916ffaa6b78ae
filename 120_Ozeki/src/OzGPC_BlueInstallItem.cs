/*
 * Builds one catalogue entry for a type: an icon and an Install link that both lead to the install
 * address, a bold title beside the link, and an HTML description below. The type constructor reads
 * the icon, nice name and description from the type's attributes and works out the link. It then
 * hands everything to Init, which assembles the nested lists and sets them as this container's
 * content.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_BlueInstallItem : OzGPC_Container
    {

        protected override List<OzHtmlHead> HeadElements()
        {
            var list = base.HeadElements();
            list.Add(new OzHtmlHead_CSS("BlueInstallItem.css"));
            return list;
        }


        public OzGPC_BlueInstallItem(Type type, string installLink = "")
        {
            // The icon and nice-name attributes are read without a null check, so the type must
            // carry both; only the description has a fallback text.
            OzEntityDescription ed = OzEntityDescription.Create(type);

            string icon = ed.Attribute<OzA_Icon>().Name;
            string title = ed.Attribute<OzA_NiceTypeName>().Name;

            OzA_Description description = ed.Attribute<OzA_Description>();
            string htmlDescription = "Description not provided.";

            if (description != null)
                htmlDescription = description.Description;

            // With no link given, the address opens a new form for the type under the Connections
            // area: "?a=Connections" followed by whatever GetOpenLink returns for the type name.
            if (string.IsNullOrEmpty(installLink))
            {
                installLink = OzGPC_OpenNewForm.GetOpenLink(type.Name);
                installLink = "?a=Connections" + installLink;
            }

            this.Init(icon, title, htmlDescription, installLink);
        }

        public void Init(string icon, string title, string htmlDescription, string installLink)
        {
            this.CSS.Box.Width = "100%";
            // Each CSS change on these components is followed by CSSUpdate so the changed values
            // take effect.
            this.CSSUpdate();

            OzGPC_List mainlist = new OzGPC_List();
            mainlist.Orientation = OzListItemType.Horizontal;


            OzGPC_Image image = new OzGPC_Image(icon);
            image.AddClass("iconImage");
            OzGPC iconLink = CreateInstallLink(installLink, image);


            OzGPC_Label titleLabel = new OzGPC_Label(title);
            titleLabel.CSS.Text.FontSize = "13px";
            titleLabel.CSS.Text.FontWeight = OzFontWeight.Bold;
            titleLabel.CSS.Box.Margin = "auto 5px auto auto";
            titleLabel.CSSUpdate();

            OzGPC_Label instalLabel = new OzGPC_Label("Install", "13px");
            instalLabel.CSS.Text.TextDecoration = TextDecoration.Underline;
            instalLabel.CSS.Color.Color = OzColor.Blue;
            instalLabel.CSSUpdate();

            OzGPC titleLink = CreateInstallLink(installLink, instalLabel);

            OzGPC_Label htmlLabel = new OzGPC_Label(htmlDescription, OzGPC_Label.ContentMode.Html);
            htmlLabel.CSS.Box.MarginTop = "0";
            htmlLabel.CSSUpdate();

            OzGPC_List titleAndInstallList = new OzGPC_List();
            titleAndInstallList.Orientation = OzListItemType.Horizontal_Flex;
            titleAndInstallList.ItemDistance = "5px";
            titleAndInstallList.CSS.Box.MarginTop = "0";
            titleAndInstallList.CSSUpdate();
            titleAndInstallList.AddItems(titleLabel, titleLink);

            OzGPC_List titleAndHtmlLabelList = new OzGPC_List();
            titleAndHtmlLabelList.CSS.Box.MarginTop = "0";
            titleAndHtmlLabelList.CSSUpdate();
            titleAndHtmlLabelList.AddItems(titleAndInstallList, htmlLabel);

            // Final layout: the icon on the left, and to its right a vertical stack of the
            // title/Install row over the description.
            mainlist.AddItems(iconLink, titleAndHtmlLabelList);

            mainlist.AddClass("blueInstallItem");

            this.Content = mainlist;
        }

        /// <summary>
        /// Both the icon and the Install label go through this, so a subclass can change how the
        /// item links, such as its target, in one place.
        /// </summary>
        protected virtual OzGPC CreateInstallLink(string installLink, OzGPC installLabel)
        {
            return new OzGPC_Hyperlink(installLink, installLabel, OzTargetPage._self);
        }

    }
}
