/*
 * Shows the latest events from a serial device in a read-only text area, each line prefixed with a
 * millisecond timestamp, with a Clear button that empties it. AppendEvent drops the oldest line
 * once more than _eventCount lines are present and pushes the change through the text area's
 * socket link.
 */
namespace Ozeki
{
    public class OzGPC_SerialDeviceInputDisplay:OzGPC_List
    {
        OzGPC_Button _btClear;
        OzGPC_TextArea _taEvents;
        const int _eventCount=20;

        public OzGPC_SerialDeviceInputDisplay()
        {
            _btClear = new OzGPC_Button("Clear");
            _btClear.JS.OnClick += Clear_JS_OnClick;

            // The area is sized for _eventCount + 1 rows, the most lines AppendEvent leaves after
            // an append.
            _taEvents = new OzGPC_TextArea("","","",_eventCount+1,50,340);
            _taEvents.IsReadOnly = true;
            _taEvents.SocketLinkEnabled = true;

            AddItems(_taEvents,_btClear);
        }

        public void AppendEvent(string eventFromSensor)
        {
            // With 21 lines present, one is removed and the new one appended, so the count stays
            // at 21.
            if (_taEvents.GetLines().Length>_eventCount)
            {
                _taEvents.RemoveFirstLine();
            }

            _taEvents.AppendLine(OzDateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.fff")+" "+eventFromSensor);
            _taEvents.Socket.Refresh();            
        }

        void Clear_JS_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // An area that is already empty is not cleared or refreshed again.
            if (string.IsNullOrEmpty(_taEvents.Value)){ return; }
            
            _taEvents.Value=string.Empty;
            _taEvents.Refresh();
        }

        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock(SYNC)
            {
                if (IsDisposed) { return; }

                if (_btClear != null)
                {
                    _btClear.JS.OnClick -= Clear_JS_OnClick;
                    _btClear.Dispose();
                    _btClear = null;
                }

                base.Dispose();
            }
        }
    }
}
