/*
 * Lays out the environment details panel as a vertical list of two horizontal rows: the hardware
 * and software tables side by side, then the allocated-resources view on its own. GetQuater wraps
 * each table with a subtitle, and CreateRow puts those wrapped items into one horizontal list. The
 * three child panels are kept in properties so other code can reach them. Dispose releases each
 * one and clears it before the base disposal.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_Environment_Details_Performance : OzGPC_Performance
    {
        public OzGPC_Environment_Details_Performance() : base()
        {
            CSS.Box.Width = "100%";
            // Full width and shown as a table cell, so the panel stretches across its parent.
            CSS.Box.Display = BoxDisplay.Table_Cell;
            CSSUpdate();

            OzGPC_List environmentDetails = new OzGPC_List();

            Resource = new OzGPC_Environment_Resource();
            Hardware = new OzGPC_Environment_Hardware();
            Software = new OzGPC_Environment_Software();

            Resource.CSS.Box.Display = BoxDisplay.Table_Cell;
            Resource.CSSUpdate();

            // Each key becomes a subtitle, and each dictionary becomes one row.
            Dictionary<string, OzGPC> dict1 = new Dictionary<string, OzGPC>();
            Dictionary<string, OzGPC> dict2 = new Dictionary<string, OzGPC>();

            dict1.Add("Hardware environment", Hardware);
            dict1.Add("Software environment", Software);

            dict2.Add("Allocated resources", Resource);

            var row1 = CreateRow(dict1);

            // The flex value of 0 0 auto keeps the row from growing or shrinking inside the list,
            // so it stays at its content height.
            row1.Class += " col-2";
            row1.CSS.Box.Flex = "0 0 auto";
            row1.CSSUpdate();

            environmentDetails.Add(row1, "100%", "auto");
            var row2 = CreateRow(dict2);

            row2.Class += " col-2";
            row2.CSS.Box.Flex = "0 0 auto";
            row2.CSSUpdate();

            environmentDetails.Add(row2, "100%", "auto");

            environmentDetails.CSS.Box.Width = "100%";
            environmentDetails.CSS.Box.Height = "100%";

            environmentDetails.CSSUpdate();

            this.Add(environmentDetails);
        }

        public OzGPC_Environment_Resource Resource { get; private set; }

        public OzGPC_Environment_Hardware Hardware { get; private set; }

        public OzGPC_Environment_Software Software { get; private set; }

        private OzGPC CreateRow(Dictionary<string, OzGPC> dict)
        {
            var Row = new OzGPC_List() { Orientation = OzListItemType.Horizontal };

            foreach (KeyValuePair<string, OzGPC> data in dict)
            {

                Row.Add(GetQuater(data.Key, data.Value), "100%", "auto");
            }

            // Row[0] must exist, so the dictionary needs at least one entry; the 10px padding
            // separates the first item from whatever follows it in the row.
            Row[0].CSS.Box.PaddingRight = "10px";
            Row[0].CSSUpdate();

            return Row;
        }

        private OzGPC_List GetQuater(string label, OzGPC ozgpc)
        {
            var List = new OzGPC_List();

            List.Add_SubTitle(label, "100%", "auto");
            List.Add(ozgpc);

            List.CSS.Box.Margin = "0px";

            List.CSSUpdate();

            return List;
        }

        private OzGPC_List GetRow()
        {
            var List = new OzGPC_List()
            {
                Orientation = OzListItemType.Vertical,
                ItemDistance = "0",
                CSS =
                {
                    Box =
                    {
                        Width = "100%",
                    }
                }
            };

            List.CSSUpdate();
            List.Class = "clearfix";

            return List;
        }

        public override void Dispose()
        {
            // IsDisposed is checked once outside the lock for a fast return, and again inside it
            // in case another caller finished disposing while this one waited.
            if (this.IsDisposed)
                return;

            lock (SYNC)
            {
                if (this.IsDisposed)
                    return;

                if (Resource != null)
                {
                    Resource.Dispose();
                    Resource = null;
                }
                if (Hardware != null)
                {
                    Hardware.Dispose();
                    Hardware = null;
                }
                if (Software != null)
                {
                    Software.Dispose();
                    Software = null;
                }

                base.Dispose();
            }
        }
    }
}
