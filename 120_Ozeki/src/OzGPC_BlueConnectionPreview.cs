/*
 * Builds a compact status preview of one connection for the GUI: a top row with the status LED,
 * the type icon, a hyperlinked name, the short type name in parentheses and an OzGPC_MPMLabel, and
 * below it a status line. The status line is the connection's LastActionLabel, and the control
 * subscribes to the connection's OnPropertyChanged to rewrite that label whenever "lastAction"
 * changes. Dispose detaches the handler and disposes the status line, so the subscription lasts as
 * long as this control.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_BlueConnectionPreview : OzGPC_List
    {
        /// <summary>
        /// Kept so Dispose can unsubscribe from the same connection the constructor subscribed to.
        /// </summary>
        OzC conn;
        /// <summary>
        /// Set by createSatusLine during construction and written by the property-change handler.
        /// </summary>
        OzGPC_Label statusLine;

        protected override List<OzHtmlHead> HeadElements()
        {
            var head = base.HeadElements();
            head.Add(new OzHtmlHead_CSS("BlueConnectionStatusPreview.css"));            
            return head;
        }
        
        public OzGPC_BlueConnectionPreview(OzC connection)                                           
        {            
            ItemDistance = "5px";            
            AddClass("BlueConnectionStatusPreviewItem");
            
            this.conn = connection;

            var t = new OzGPC_MPMLabel(connection);
            t.CSS.Box.MarginLeft = "5px";
            t.CSSUpdate();

            var nameLabelGroup = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "3px" };

            // Link, type name and rate label sit side by side, centred vertically by the flex
            // settings that follow.
            nameLabelGroup.AddItems(CreateLink(conn), CreateNameLabel(conn), t);
            nameLabelGroup.CSS.Box.AlignItems = BoxAlignItems.Center;
            nameLabelGroup.CSS.Box.Display = BoxDisplay.Flex;
            nameLabelGroup.CSSUpdate();

            var iconAndNameGroup = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "3px" };
            iconAndNameGroup.AddItems(createIndicatorIcon(conn), createIcon(conn), nameLabelGroup);

            // Item order gives the layout: the icon row first, the status line beneath it.
            AddItems(iconAndNameGroup, createSatusLine(conn));                   

            // Subscribed last, after statusLine has been set, so the handler has a label to update
            // from the first change on.
            conn.OnPropertyChanged += new EventHandler<OzPropertyChangedArgs>(ConnImpl_OnPropertyChanged);
        }

        private OzGPC createIndicatorIcon(OzC conn)
        {
            var icon = conn.GetStatusIndicatorLed();
            icon.CSS.Box.MarginTop = "2px";
            icon.CSSUpdate();
            return icon;
        }

        private OzGPC createSatusLine(OzC conn)
        {
            // Whatever conn.LastActionLabel returns is kept as statusLine, and Dispose later
            // disposes it.
            statusLine = conn.LastActionLabel;            
            
            var statusLineList = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "10px" };            
            statusLineList.Add(statusLine);

            statusLineList.CSS.Box.MarginLeft = "20px";
            statusLineList.CSSUpdate();
            
            return statusLineList;
        }

        private OzGPC createIcon(OzC connection)
        {
            OzA_Icon icon = connection.EntityDescription.Attribute<OzA_Icon>();

            String iconName = icon.Name;

            // A 16x16 mini icon is used when the attribute names one; otherwise the main icon is
            // shown, sized to 16 pixels.
            if (!String.IsNullOrEmpty(icon.Mini16x16))
            {
                iconName = icon.Mini16x16;
            }

            OzGPC gpc = new OzGPC_Image(iconName);
            gpc.CSS.Box.Width   =    "16px";
            gpc.CSS.Box.Height  =    "16px";
            gpc.CSSUpdate();

            return gpc;
        }

        private String getConnectionURL(OzC connection)
        {
            // Produces a relative query such as "?a=<details page>&ConnectionID=<encoded id>"; the
            // ID is URL-encoded because it is placed in a query string.
            string detailsPageName = OzEntityDescription<OzC>.Get.DetailsPageName;

            return "?a=" + detailsPageName + "&ConnectionID=" + CyneTraStrings.UrlEncode(connection.ID);
        }

        private OzGPC CreateLink(OzC connection)
        {
            // The shown name goes through CyneTraStrings.GetFrontWithDots with a limit of 20; the
            // link target comes from the connection parameter, the same object as conn.
            OzGPC linked = new OzGPC_Label(CyneTraStrings.GetFrontWithDots(conn.Name,20));
            linked.AddClass("BlueConnectionStatusPreviewHyperlinkLabel");
            
            // CyneTraStrings.NoCacheRandomString is appended to the URL, as it is for the
            // type-name link.
            OzGPC result = new OzGPC_Hyperlink(getConnectionURL(connection) + CyneTraStrings.NoCacheRandomString(), linked,OzTargetPage._self);
            result.AddClass("BlueConnectionStatusPreviewHyperlink");
   
            return result;
        }

        private OzGPC CreateNameLabel(OzC connection)
        {
            OzGPC linked = new OzGPC_Label(CyneTraStrings.GetFrontWithDots(connection.EntityDescription.NiceTypeNameShort,20));            
            linked.AddClass("BlueConnectionStatusPreviewName");            
            OzGPC_Hyperlink link = new OzGPC_Hyperlink(getConnectionURL(connection) + CyneTraStrings.NoCacheRandomString(), linked, OzTargetPage._self);          
            link.AddClass("BlueConnectionStatusPreviewName");

            OzGPC_List result = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "1px"
                                                   , CSS = { Box = { Display = BoxDisplay.Inline_Table} }
                                                 };
            result.CSSUpdate();
         
            // Plain-text brackets around the link make it render as " (Type)" after the name.
            result.Add_Label(" (","auto","auto",OzGPC_Label.ContentMode.PlainText);            
            result.Add(link);
            result.Add_Label(")", "auto", "auto", OzGPC_Label.ContentMode.PlainText);            
            
            return result;
        }

        void ConnImpl_OnPropertyChanged(object sender, OzPropertyChangedArgs e)
        {
            // Any exception is swallowed, so a failure while updating the label does not reach the
            // code that raised the connection's event.
            try
            {
                // Only lastAction changes matter; other properties and null values are ignored.
                if (!e.Property.Equals("lastAction")){ return; }                    
                if (e.Value == null) { return; }
                var full = e.Value.ToString();

                // Unchanged text skips the assignment and Refresh, avoiding a redundant GUI
                // update.
                if(this.statusLine.Text == full){return;}
                
                this.statusLine.Text = full;
                this.statusLine.Refresh();
            }
            catch { }
        }

        public override void Dispose()
        {
            // IsDisposed is checked before and again inside the lock, so concurrent calls run the
            // teardown once.
            if (IsDisposed) { return; }
            lock (SYNC)
            {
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
