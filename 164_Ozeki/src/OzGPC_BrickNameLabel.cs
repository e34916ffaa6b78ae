/*
 * Shows, as label text, the name of the brick whose connection owns the device's protocol stack,
 * redrawing only when that name has changed.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_BrickNameLabel : OzGPC_Label
    {
        private OzC_LegoDev _dev;

        public OzGPC_BrickNameLabel(OzC_LegoDev dev)
        {
            _dev = dev;
        }

        /// <summary>
        /// Does nothing while the device has no manager; an unchanged name returns early, skipping
        /// both Refresh and base.IndexB.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if (_dev.DeviceManager == null)
            {
                return;
            }
            string brickName = ((OzC_LegoConn)_dev.DeviceManager.Protocol.Stack.Owner).BrickName;
            if (Text == brickName)
            {
                return;
            }
            Text = brickName;
            Refresh();
            base.IndexB(r);

        }

    }
}
