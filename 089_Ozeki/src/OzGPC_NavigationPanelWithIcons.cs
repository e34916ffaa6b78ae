/*
 * Builds a navigation panel whose entries show an icon beside a bold title and a smaller subtitle,
 * and adds its own stylesheet to the page head. Subclasses fill the panel by overriding
 * AddPanelNodes, either building entries with CreatePanelNode or passing page types to
 * Add_PageType, which reads their display attributes.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_NavigationPanelWithIcons : OzGPC_NavigationPanel
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            var l = base.HeadElements();
            l.Add(new OzHtmlHead_CSS("NavigationPanelWithIcons.css"));
            return l;
        }

        public OzGPC_NavigationPanelWithIcons(OzContentStoreMode mode = OzContentStoreMode.ServerSide) : base(mode)
        {
            // The virtual call runs before any derived constructor body, so an override cannot
            // rely on state set there.
            AddPanelNodes();
        }

        protected virtual void AddPanelNodes()
        {
        }

        protected OzGPC_NavigationPanelNode CreatePanelNode(string titleText, string subText, string icon, OzGPC content)
        {
            // Row with the icon on the left and the title and subtitle labels on the right; the
            // whole row becomes the node's title, not its content.
            var o = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "10px" };
            o.AddClass("IMPanelNodeContent");
            var p = new OzGPC_Image(icon) { Class = "IMIcon" };
            p.CSS.Box.PaddingLeft = "6px";
            p.CSSUpdate();
            var q = new OzGPC_List { ItemDistance = "3px" };
            var r = new OzGPC_Label(titleText) 
			{ 
				CSS = 
				{ 
					Text = 
					{ 
						FontSize = "16px",
						FontWeight = OzFontWeight.Bold
					} 
				} 
			};
			r.CSSUpdate();
            q.AddItems(r, new OzGPC_Label(subText));
            o.AddItems(p, q);
            return new OzGPC_NavigationPanelNode(o, content);
        }

        public void Add_PageType(Type t)
        {
            try
            {
                // Needs a public parameterless constructor; any failure here or below is swallowed
                // by the empty catch and the type is simply not added. A type that is not an OzGPC
                // gives a null o, so the node has no content.
                var o = Activator.CreateInstance(t) as OzGPC;
                var name = t.GetCustomAttribute<OzA_NiceTypeName>();
                var pageName = name == null ? t.Name : name.Name;
                var description = t.GetCustomAttribute<OzA_Description>();
                var descriptionText = description == null ? "No OzA_Descriptoin" : description.Description;
                var icon = t.GetCustomAttribute<OzA_Icon>();
                // Missing attributes fall back to the type name, a placeholder description and a
                // default icon path.
                var iconFilename = icon == null ? "OzIcon_tech_support/011-browser.svg" : icon.Name;
                AddNode(CreatePanelNode(pageName, descriptionText, iconFilename, o));

            }
            catch
            {
            }
        }
    }
}
