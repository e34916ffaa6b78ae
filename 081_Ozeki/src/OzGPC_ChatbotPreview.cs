/*
 * Builds a compact preview card for one chatbot connection: a 40px icon beside a vertical stack
 * holding a hyperlink with the bot's name and a status line. The constructor assembles the nested
 * lists and then subscribes to the bot's property-change event. The handler reacts only to
 * "lastAction" changes. Dispose detaches that handler under SYNC, so the bot stops referencing the
 * card.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_ChatbotPreview : OzGPC_List
    {
        /// <summary>
        /// Kept after construction so Dispose can remove the handler it subscribed.
        /// </summary>
        OzC ChatBot;
        OzGPC_Label statusLine;

        protected override List<OzHtmlHead> HeadElements()
        {
            return base.HeadElements();
        }

        public OzGPC_ChatbotPreview(OzC chatBot)
        {
            CSS.Box.Padding = "5px";
            CSS.Box.Width = "100%";
            CSS.Border.BorderBottom = "1px solid #dedede";

            CSSUpdate();

            ItemDistance = "5px";

            this.AddClass("BlueConnectionStatusPreviewItem");

            this.ChatBot = chatBot;

            OzGPC_List label = new OzGPC_List();
            label.Orientation = OzListItemType.Vertical;

            OzGPC link = CreateLink(ChatBot);
            OzGPC statusText = createSatusLine(ChatBot);

            label.Add(link);
            label.Add(statusText);

            OzGPC_List combo = new OzGPC_List();
            combo.Orientation = OzListItemType.Horizontal;
            combo.ItemDistance = "8px";

            OzGPC icon = createIcon(ChatBot);
            combo.Add(icon);
            combo.Add(label);

            this.Add(combo);

            // Subscribed only after the layout is built; Dispose must remove this, or the bot
            // keeps the card alive.
            ChatBot.OnPropertyChanged += ConnImpl_OnPropertyChanged;
        }

        private OzGPC createSatusLine(OzC conn)
        {
            OzGPC_Label lab = conn.LastActionLabel;

            // An AI chatbot with a model shows the model description, shortened to 40 characters,
            // instead of the connection's last-action label.
            var aiconn = conn as OzC_ChatBotAI;
            if (aiconn != null && aiconn.AIModel != null)
            {
                lab = new OzGPC_Label(CyneTraStrings.GetFrontWithDots(aiconn.AIModel.Description, 40));
            }

            // Hidden horizontal overflow clips text that would otherwise widen the card.
            lab.CSS.Box.OverflowX = BoxOverflow.Hidden;
            lab.CSSUpdate();
            return lab;
        }

        private OzGPC createIcon(OzC aimodel)
        {
            var icon = aimodel.EntityDescription.Attribute<OzA_Icon>();

            string icon16Address = icon.Name;
            // Falls back to the icon's Name when no 16x16 variant is set; either image is then
            // sized to 40x40px.
            if (!String.IsNullOrEmpty(icon.Mini16x16))
            {
                icon16Address = icon.Mini16x16;
            }

            OzGPC res = new OzGPC_Image(icon16Address);

            res.CSS.Box.Width = "40px";
            res.CSS.Box.Height = "40px";
            res.CSSUpdate();

            return res;
        }

        private OzGPC CreateLink(OzC chatbot)
        {
            string text = chatbot.Name;

            if (chatbot is IOzDisplayName)
            {
                text = ((IOzDisplayName)chatbot).GetDisplayName();
            }
            // Example: a name "sales_bot@localhost" becomes "sales bot".
            text = text.Replace("_", " ").Replace("@localhost", "");

            var textlabel = new OzGPC_Label(CyneTraStrings.GetFrontWithDots(text, 40)); //cut long names.
            textlabel.CSS.Text.FontSize = "22px";
            textlabel.CSS.Box.OverflowX = BoxOverflow.Hidden;
            textlabel.CSSUpdate();

            // The random no-cache suffix changes the URL on each build, and _self opens the
            // details page in the current tab.
            return new OzGPC_Hyperlink(
                getConnectionURL(chatbot) + CyneTraStrings.NoCacheRandomString(),
                textlabel,
                OzTargetPage._self);
        }

        private string getConnectionURL(OzC connection)
        {
            string prefix = OzEntityDescription<OzC>.Get.DetailsPageName;

            // The ID is URL-encoded so characters such as & or = cannot split the query string.
            return "?a=" + prefix + "&ConnectionID=" + CyneTraStrings.UrlEncode(connection.ID);
        }

        private void ConnImpl_OnPropertyChanged(
            object sender,
            OzPropertyChangedArgs e)
        {
            try
            {
                // Returns early for other properties, null values, no status label, or unchanged
                // text, so Refresh runs only on a real change.
                if (!e.Property.Equals("lastAction"))
                {
                    return;
                }

                if (e.Value == null)
                {
                    return;
                }

                string value = e.Value.ToString();
                if (statusLine == null)
                {
                    return;
                }

                if (statusLine.Text == value)
                {
                    return;
                }

                statusLine.Text = value;
                statusLine.Refresh();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The first check skips the lock when already disposed; the second, under the lock, stops
        /// two concurrent calls from both cleaning up.
        /// </summary>
        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                if (ChatBot != null)
                {
                    ChatBot.OnPropertyChanged -= ConnImpl_OnPropertyChanged;
                }

                if (statusLine != null)
                {
                    statusLine.Dispose();
                    statusLine = null;
                }

                base.Dispose();
            }  //lock
        }  //void Dispose()

    }
}
