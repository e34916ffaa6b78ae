/*
 * Builds a page panel that computes a Fletcher-16 checksum. The user types text into the text
 * area, and the Ok button's click handler passes it to OzChecksumFletcher and writes the resulting
 * hex string into the labeled output. The three controls are kept in fields so that the click
 * handler can reach them and Dispose can detach and release them.
 */
using Ozeki;

namespace Ozeki
{
    public class OzGPC_Fletcher16 : OzGPC_List
    {
        #region Fields

        private OzGPC_TextArea _input;
        private OzGPC_Label _output;
        private OzGPC_Button _ok;

        #endregion

        #region Constructors
        public OzGPC_Fletcher16()
        {
            // Items are stacked 10px apart. The output sits in its own inner list so that
            // "Checksum: " is shown with the result.
            this.ItemDistance = "10px";
            OzGPC_SectionTitle title = new("Fletcher16 checksum calculator");
            OzGPC_Label text = new("A checksum is a small-size datum from a block of digital data for the purpose of detecting errors <br>which may have been introduced during its transmission.<br> If the checksum is incorrect we send again the command to the arduino.");
            _input = new();
            _input.Rows = 5;
            _input.Cols = 60;
            _ok = new OzGPC_Button("Ok");
            _ok.JS.OnClick += new EventHandler<OzAjaxUpdateArgs>(Ok_OnClick);
            _output = new();
            OzGPC_List labeledOutput = new();
            labeledOutput.Add_LabeledGPC("Checksum: ", _output);
            this.Add(title);
            this.Add(text);
            this.Add(_input);
            this.Add(_ok);
            this.Add(labeledOutput);
        }

        #endregion

        #region Events

        private void Ok_OnClick(object? sender, OzAjaxUpdateArgs e)
        {
            // Each click recomputes the checksum from the current text. The null-forgiving
            // operator assumes that the text area has a value.
            string checkSum = OzChecksumFletcher.GetChecksumHexString(_input.Value!);
            _output.Text = checkSum;
            _output.Refresh();
        }

        #endregion

        #region Virtual Methods

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            // IsDisposed is checked again inside the lock because another thread may finish
            // disposing between the first check and the moment SYNC is taken.
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }
                if (_ok != null)
                {
                    // The handler is removed before disposal so the button no longer references
                    // this panel.
                    _ok.JS.OnClick -= Ok_OnClick;
                    _ok.Dispose();
                    _ok = null;
                }
                if (_input != null)
                {
                    _input.Dispose();
                    _input = null;
                }
                if (_output != null)
                {
                    _output.Dispose();
                    _output = null;
                }
                base.Dispose();
            }

        }

        #endregion
    }
}
