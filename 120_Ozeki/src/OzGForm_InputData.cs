/*
 * Bundles the controls generated for one edited property: the input, an optional tooltip image, a
 * trailing label, a list view and the table row. It also keeps the property description, so all of
 * these can be released in one Dispose call.
 */
using System;

namespace Ozeki {

    public class OzGForm_InputData : IDisposable {
        public OzGPC Input { get; set; }
        internal OzGPC_Image ToolTip { get; set; }
        internal OzGPC_Label After { get; set; }
        internal OzGPC_List List { get; set; }
        internal OzPropertyDesc PropertyDesc { get; set; }
        public OzGPC_TableRow Row { get; set; }

        public bool IsTemp { get; set; }
        public OzGForm_InputData(OzPropertyDesc propertyDesc, OzGPC input, OzGPC_TableRow row) {
            PropertyDesc = propertyDesc;
            Input = input;
            Row = row;
        }

        /// <summary>
        /// Row stays null with this constructor, and Dispose skips null members.
        /// </summary>
        public OzGForm_InputData(OzPropertyDesc propertyDesc, OzGPC input) {
            PropertyDesc = propertyDesc;
            Input = input;
        }
        /// <summary>
        /// Disposes each control that is set and then clears the reference, so a second call does
        /// nothing. PropertyDesc is only dropped, not disposed.
        /// </summary>
        public void Dispose() {

            if (Input != null) {
                Input.Dispose();
                Input = null;
            }
            if (ToolTip != null) {
                ToolTip.Dispose();
                ToolTip = null;
            }
            if (After != null) {
                After.Dispose();
                After = null;
            }
            if (List != null) {
                List.Dispose();
                List = null;
            }
            if (PropertyDesc != null) {
                PropertyDesc = null;
            }
            if (Row != null) {
                Row.Dispose();
                Row = null;
            }

        }


    }
}
