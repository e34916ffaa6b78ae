/*
 * Shows one connection as a compact preview. The top row holds a status LED, a 16x16 type icon, a
 * link with the connection's name, its type name in parentheses and an optional combined MPM
 * label; the connection's last-action label sits below. The preview subscribes to the connection's
 * OnPropertyChanged to keep that label current and unsubscribes on Dispose. The name link and the
 * type link both lead to the connection's details page.
 */
using System.Collections.Generic;

namespace Ozeki
{
	public class OzGPC_ConnectionPreview : OzGPC_List
	{
	    private OzC conn;
	    private OzGPC_Label statusLine;

	    protected override List<OzHtmlHead> HeadElements()
	    {
		    var list = base.HeadElements();
		    list.Add(new OzHtmlHead_CSS("ConnectionPreview.css"));
		    return list;
	    }

	    public OzGPC_ConnectionPreview(OzC connection) : this(connection, true)
	    {
		
	    }

        /// <summary>
        /// Passing false for useMPMLabel leaves out the combined MPM label; the one-argument
        /// constructor passes true.
        /// </summary>
        public OzGPC_ConnectionPreview(OzC connection, bool useMPMLabel)
        {
            ItemDistance = "5px";
            AddClass("BlueConnectionStatusPreviewItem");
            conn = connection;

            OzGPC_List linklabel = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "3px" };
            linklabel.Add(CreateLink(conn));
            linklabel.Add(CreateNameLabel(conn));
            if (useMPMLabel)
            {
                var mpmLabel = new OzGPC_MPMLabel_Combined(connection);
                mpmLabel.CSS.Box.MarginLeft = "5px";
                mpmLabel.CSSUpdate();
                linklabel.Add(mpmLabel);
            }
            linklabel.CSS.Box.AlignItems = BoxAlignItems.Center;
            linklabel.CSS.Box.Display = BoxDisplay.Block;
            linklabel.CSSUpdate();

            OzGPC_List first = new OzGPC_List() {Orientation = OzListItemType.Horizontal, ItemDistance = "3px"};
            first.AddItems(createIndicatorIcon(conn), createIcon(conn), linklabel);
            
            
            
            AddItems(first, createSatusLine(conn));

            // The subscription comes last, after createSatusLine has set statusLine, because the
            // handler writes to statusLine.
            conn.OnPropertyChanged += ConnImpl_OnPropertyChanged;
        }

	    private OzGPC createIndicatorIcon(OzC conn)
	    {
		    var isLed = conn.GetStatusIndicatorLed();
		    isLed.CSS.Box.MarginTop = "2px";
		    isLed.CSSUpdate();
		    return isLed;
	    }

	    /// <summary>
	    /// statusLine keeps the object returned by conn.LastActionLabel, and the property handler
	    /// updates that same object.
	    /// </summary>
	    private OzGPC createSatusLine(OzC conn)
        {
            statusLine = conn.LastActionLabel;
            OzGPC_List l = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "10px"};
            l.Add(statusLine);
            l.CSS.Box.MarginLeft = "20px";
            l.CSSUpdate();
            return l;
        }

        /// <summary>
        /// Uses the OzA_Icon attribute's Mini16x16 image when it is set, otherwise its Name, and
        /// sizes the display to 16x16 in both cases.
        /// </summary>
        private OzGPC createIcon(OzC connection)
        {
            var icon = connection.EntityDescription.Attribute<OzA_Icon>();
            string iconSource = icon.Name;
            if(!string.IsNullOrEmpty(icon.Mini16x16))
            {
                iconSource = icon.Mini16x16;
            }
         
            OzGPC iconGpc = new OzGPC_Image(iconSource);
            iconGpc.CSS.Box.Width = "16px";
            iconGpc.CSS.Box.Height = "16px";
            iconGpc.CSSUpdate();
            return iconGpc;
        }

        /// <summary>
        /// The ID is URL-encoded so that characters such as "&amp;" or spaces in it cannot break
        /// the query string.
        /// </summary>
        private string getConnectionURL(OzC connection)
        {
            string path = OzEntityDescription<OzC>.Get.DetailsPageName;
            return "?a=" + path + "&ConnectionID=" + CyneTraStrings.UrlEncode(connection.ID);
        }

        /// <summary>
        /// A connection that implements IOzDisplayName shows its display name rather than Name.
        /// Either name goes through GetFrontWithDots with a limit of 20.
        /// </summary>
        private OzGPC CreateLink(OzC connection)
        {
            string conName = connection.Name;
            if (connection is IOzDisplayName)
            {
                conName = (connection as IOzDisplayName).GetDisplayName();
            }

            OzGPC_Label lc = new OzGPC_Label(CyneTraStrings.GetFrontWithDots(conName, 20));
            lc.AddClass("BlueConnectionStatusPreviewHyperlinkLabel");
           

            string url = getConnectionURL(connection) + CyneTraStrings.NoCacheRandomString();
            OzGPC h = new OzGPC_Hyperlink(url, lc, OzTargetPage._self);
            h.AddClass("BlueConnectionStatusPreviewHyperlink");
            return h;
        }

        /// <summary>
        /// A connection that implements IOzConnectionPreviewLabelProvider supplies its own label.
        /// That label replaces the default type-name link and gets the same CSS class and inline
        /// display. The result is wrapped as " (", label, ")" in a horizontal grid list.
        /// </summary>
        private OzGPC CreateNameLabel(OzC c)
        {
            var ti = CreateTypeNameInfo(c);
            var ilpl = c as IOzConnectionPreviewLabelProvider;
            if (ilpl != null)
            {
                ti = ilpl.GetConnectionPreviewLabel();
                ti.AddClass("BlueConnectionStatusPreviewName");
                ti.CSS.Box.Display = BoxDisplay.Inline;
                ti.CSSUpdate();
            }

            OzGPC_List l = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal,
                ItemDistance = "1px",
                CSS =
                {
                    Box = { Display = BoxDisplay.Grid}
                }
            };
            l.CSSUpdate();
            l.Add_Label(" (", "auto", "auto", OzGPC_Label.ContentMode.Text);
            l.Add(ti);
            l.Add_Label(")", "auto", "auto", OzGPC_Label.ContentMode.Text);
            return l;
        }

        private OzGPC CreateTypeNameInfo(OzC connection)
		{
		    string typeName = "";

		    typeName = connection.EntityDescription.NiceTypeNameShort;
		    
		    OzGPC_Label l = new OzGPC_Label(CyneTraStrings.GetFrontWithDots(typeName,20));
            l.AddClass("BlueConnectionStatusPreviewName");
            l.CSS.Text.FontSize = "10px";
            l.CSSUpdate();

            string url = getConnectionURL(connection)+CyneTraStrings.NoCacheRandomString();
		    OzGPC pp = new OzGPC_Hyperlink(url, l, OzTargetPage._self);
            pp.AddClass("BlueConnectionStatusPreviewName");
		    return pp;
		}

		/// <summary>
		/// Reacts only to the "lastAction" property, and only when its value is non-null and
		/// differs from the current text, so unrelated or repeated changes cause no refresh.
		/// </summary>
		private void ConnImpl_OnPropertyChanged(object sender, OzPropertyChangedArgs e)
		{
            try
			{
				if (!e.Property.Equals("lastAction"))
				{
					return;
				}

                if (e.Value == null)
				{
					return;
				}

                string newText = e.Value.ToString();
                if (statusLine.Text == newText)
				{
					return;
				}

				statusLine.Text = newText;
                statusLine.Refresh();
            }
			catch
			{
			}
		}

        /// <summary>
        /// IsDisposed is checked again inside the lock, so concurrent calls dispose only once.
        /// Removing the handler stops the connection from calling into a disposed preview.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed) return;

            lock (SYNC)
            {
                if (IsDisposed) return;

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
