/*
 * A label showing the current time as HH:mm, with the date as yyyy-MM-dd in its title, both in
 * invariant culture. Both are refreshed each time the label is rendered through IndexB.
 */
using System;
using System.Globalization;

namespace Ozeki
{
    /// <summary>
    /// The server's date and time, as of the last rendering.
    /// </summary>
    public class OzGPC_DateTimeClock : OzGPC_Label
    {
        public OzGPC_DateTimeClock()
        {
            AddClass("DateTimeClock");
            update();
        }

        private void update()
        {
            DateTime now = DateTime.Now;
            Text = now.ToString("HH:mm", CultureInfo.InvariantCulture);
            Title = now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            // Updating before base.IndexB makes the output show the time of this request.
            update();
            base.IndexB(r);
        }
    }
}
