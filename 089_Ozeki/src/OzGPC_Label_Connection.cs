/*
 * Connection label built as a list. In State mode it holds an inner vertical list with the name
 * label above a 16px status image; otherwise it holds just the name label.
 */
namespace Ozeki
{
    public class OzGPC_Label_Connection : OzGPC_List
    {
        private const string _red = "red_disconnected.png";
        private const string _green = "green_connected.png";

        OzGPC_Image _image;

        /// <summary>
        /// Takes the image source and stores the new image in _image so Dispose can release it.
        /// </summary>
        private void ImageConnected(string color)
        {
            _image = new OzGPC_Image(color);
            _image.CSS.Box.Width = "16px";
            _image.CSS.Box.Height = "16px";
            _image.CSSUpdate();
        }
        public OzGPC_Label_Connection(string name, OzConnectionMode mode, OzConnectionState conn)
        {
            OzGPC_List list = new OzGPC_List() { Orientation = OzListItemType.Vertical, ItemDistance = "0.6em" };
            list.CSS.Box.AlignItems = BoxAlignItems.Center;
            list.CSSUpdate();

            if (mode == OzConnectionMode.State)
            {
                // Only Connected shows the green image; every other state shows the red one.
                if (conn == OzConnectionState.Connected)
                {
                    ImageConnected(_green);
                }
                else
                {
                    ImageConnected(_red);
                }
                list.AddItems(
                    new OzGPC_Label(name),
                    _image
                );
                Add(list);
                return;
            }
            // Outside State mode no image is created and _image stays null.
            AddItems(new OzGPC_Label(name));

        }
        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                if (IsDisposed) { return; }
                if (_image != null)
                {
                    _image.Dispose();
                    _image = null;
                }
                base.Dispose();
            }
        }
    }
}
