/*
 * A combo box of video capabilities. ReInitOptions replaces its options wholesale, and its form
 * value is the selected capability object, not the submitted text.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_CameraResolutionComboBox : OzGPC_ComboBox<OzBaseVideoCapability>
    {
        public OzGPC_CameraResolutionComboBox(string name)
            : this()
        {
            Name = name;
        }

        public OzGPC_CameraResolutionComboBox()
        {
        }

        public void ReInitOptions(List<OzBaseVideoCapability> list)
        {
            Clear();
            AddOption(list);
        }

        /// <summary>
        /// Overridden with an empty body, so selecting by ID does nothing here.
        /// </summary>
        protected override void SelectID(string id)
        {
        }

        /// <summary>
        /// Values of any other type, including null, are ignored and keep the current selection.
        /// </summary>
        public override void SetValue(object value)
        {
            if (value is OzBaseVideoCapability)
                Value = (OzBaseVideoCapability)value;
        }

        /// <summary>
        /// Ignores the submitted text and always succeeds with the current Value.
        /// </summary>
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            to = Value;
            return true;
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // Option slots are cleared, not disposed, before the list is dropped.
                if (Options != null)
                {
                    for (var i = 0; i < Options.Count; i++)
                        Options[i] = null;
                    Options = null;
                }

                base.Dispose();
            }
        }
    }
}
