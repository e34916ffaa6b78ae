using System;
using System.Collections.Generic;
using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// This view displays one AI model: an icon of its type, a link to its details page with its name and type,
    /// and a status line that shows its description and later its last action.
    /// </summary>
    public class OzGPC_ModelPreview : OzGPC_List
    {
        /// <summary>
        /// The AI model instance that belongs to this preview.
        /// </summary>
        private OzAIModel conn;

        /// <summary>
        /// Status view.
        /// </summary>
        private OzGPC_Label statusLine;

        protected override List<OzHtmlHead> HeadElements()
        {
            var ret = base.HeadElements();
            ret.Add(new OzHtmlHead_CSS("ConnectionPreview.css"));
            return ret;
        }

        /// <summary>
        /// connection must not be null: its name, description and type are read here. Dispose
        /// removes the property-change subscription added at the end.
        /// </summary>
        public OzGPC_ModelPreview(OzAIModel connection)
        {
            this.ItemDistance = "5px";
            this.AddClass("BlueConnectionStatusPreviewItem");
            conn = connection;
            OzGPC_List title = new OzGPC_List();
            title.Orientation = OzListItemType.Horizontal;
            title.ItemDistance = "3px";
            title.Add(CreateLink(conn));
            title.Add(CreateNameLabel(conn));
            title.CSS.Box.AlignItems = BoxAlignItems.Flex_Start;
            title.CSS.Box.Display = BoxDisplay.Flex;
            title.CSSUpdate();
            OzGPC_List titlewithicon = new OzGPC_List();
            titlewithicon.Orientation = OzListItemType.Horizontal;
            titlewithicon.ItemDistance = "3px";
            titlewithicon.AddItems(createIcon(conn), title);
            // Layout: icon, then the name link and "(Type)" label on one row, with the status line
            // below.
            this.AddItems(titlewithicon, createSatusLine(conn));
            conn.OnPropertyChanged += ConnImpl_OnPropertyChanged;
        }

        private OzGPC createSatusLine(OzAIModel conn)
        {
            // Starts with the model's description. lastAction changes replace it later.
            statusLine = new OzGPC_Label(conn.Description);
            OzGPC_List ret = new OzGPC_List();
            ret.Orientation = OzListItemType.Horizontal;
            ret.ItemDistance = "10px";
            ret.Add(statusLine);
            ret.CSS.Box.MarginLeft = "20px";
            ret.CSSUpdate();
            return ret;
        }
        private OzGPC createIcon(OzAIModel aimodel)
        {
           
            // Requires the model type to carry an OzA_Icon attribute. The 16x16 variant is
            // preferred, and Name is used when that variant is empty.
            OzA_Icon icon = aimodel.EntityDescription.Attribute<OzA_Icon> ();
            string iconurl = icon.Name;
            if (!string.IsNullOrEmpty(icon.Mini16x16))
            {
                iconurl = icon.Mini16x16;
            }
            
            var ret=(OzGPC) new OzGPC_Image(iconurl);
            // Forced to 16x16 whichever image was chosen.
            ret.CSS.Box.Width = "16px";
            ret.CSS.Box.Height = "16px";
            ret.CSSUpdate();
            return ret;
        }

        /// <summary>
        /// Gets the URL of the AI model's details page.
        /// </summary>
        /// <param name="aimodel"></param>
        /// <returns>URL of the details page.</returns>
        private string getConnectionURL(OzAIModel aimodel)
        {
            string pagename = OzEntityDescription<OzAIModel>.Get.DetailsPageName;
            // The ID is URL-encoded so characters such as '&' in an ID cannot split the query
            // string.
            return "?a=" + pagename + "&ai_model_id=" + CyneTraStrings.UrlEncode(aimodel.ID);
        }

        /// <summary>
        /// Creates a link to the details page of the AI model, captioned with its name.
        /// </summary>
        /// <param name="connection">The AI model.</param>
        /// <returns>Link to the details page of the AI model.</returns>
        private OzGPC CreateLink(OzAIModel connection)
        {
            string caption = connection.Name;
            // A display name, when the model provides one, takes precedence over Name.
            if (connection is IOzDisplayName)
            {
                caption = ((IOzDisplayName)connection).GetDisplayName();
            }
            
            OzGPC_Label label = new OzGPC_Label(CyneTraStrings.GetFrontWithDots(caption, 20));
            label.AddClass("BlueConnectionStatusPreviewHyperlinkLabel");
            OzGPC ret = new OzGPC_Hyperlink(getConnectionURL(connection) + CyneTraStrings.NoCacheRandomString(),
                 label);
            ret.AddClass("BlueConnectionStatusPreviewHyperlink");
            
            return ret;
        }


        /// <summary>
        /// Creates a label about the type of the AI model.
        /// </summary>
        /// <param name="c">The AI model.</param>
        /// <returns>Label about the type of the AI model.</returns>
        private OzGPC CreateNameLabel(OzAIModel c)
        {
            OzGPC connTypeName = CreateTypeNameInfo(c);
            OzGPC_List ret = new OzGPC_List();
            ret.Orientation = OzListItemType.Horizontal;
            ret.ItemDistance = "1px";
            ret.CSS.Box.Display = BoxDisplay.Inline;
            ret.CSSUpdate();
            // Renders as "(Type)" right after the name link.
            ret.Add_Label(" (");
            ret.Add(connTypeName);
            ret.Add_Label(")");
            return ret;
        }

        /// <summary>
        /// Creates a link and a label about the type of the AI model.
        /// </summary>
        /// <param name="connection">The AI model.</param>
        /// <returns>Link and label about the type of the AI model.</returns>
        private OzGPC CreateTypeNameInfo(OzAIModel connection)
        {
            OzGPC_Label label = new OzGPC_Label(CyneTraStrings.GetFrontWithDots(connection.EntityDescription.NiceTypeNameShort, 20));
            label.AddClass("BlueConnectionStatusPreviewName");
            label.CSS.Text.FontSize = "10px";
            label.CSSUpdate();
            OzGPC ret = new OzGPC_Hyperlink( getConnectionURL(connection) + CyneTraStrings.NoCacheRandomString(), label);
            ret.AddClass("BlueConnectionStatusPreviewName");
            return ret;
        }

        private void ConnImpl_OnPropertyChanged(object sender, OzPropertyChangedArgs e)
        {
            try
            {
                // Only lastAction updates the status line. Null values are ignored, and an
                // unchanged text skips the Refresh.
                if (e.Property.Equals("lastAction"))
                {
                    if (e.Value == null) return;
                    string newText = e.Value.ToString();
                    if (statusLine.Text == newText) { return; }
                    statusLine.Text = newText;
                    statusLine.Refresh();
                }
            }
            catch { }
        }

        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                // Unsubscribes before statusLine is nulled. An event arriving meanwhile fails
                // inside the handler and is absorbed by its catch.
                if (IsDisposed) { return; }
                if (conn != null)
                {
                    conn.OnPropertyChanged -= ConnImpl_OnPropertyChanged;
                }
               
                if (statusLine != null)
                {
                    statusLine.Dispose();
                    statusLine = null;
                }

                base.Dispose();
            }
        }
    }

}
