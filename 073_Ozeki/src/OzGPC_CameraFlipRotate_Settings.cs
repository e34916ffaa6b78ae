/*
 * Edits a rotate/flip setting as two flip checkboxes plus a rotation combo, each in its own
 * horizontal row. SetValue splits a stored OzRotateFlipType into the three controls. TryParse
 * combines them back into one value through one of four Flip helpers, chosen by the checkbox pair.
 * Only eight combined values are produced: no rotation or 90 degrees, each with four flip states.
 * Choices of 180 and 270 degrees are folded into those by toggling both flips, because a half turn
 * equals flipping both axes.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_CameraFlipRotate_Settings : OzGPC_List, IOzInputCollection
    {
        private OzGPC_CheckBox _flipHorizontal;
        private OzGPC_CheckBox _flipVertical;
        private OzGPC_ComboBox_Enum<OzCameraRotateType> _rotateType;

        /// <summary>
        /// Plain name slot for the input collection; nothing in this class reads it.
        /// </summary>
        public string Name { get; set; }

        public OzGPC_CameraFlipRotate_Settings()
        {
            ItemDistance = "10px";

            init();
        }

        /// <summary>
        /// Builds the rows in display order: horizontal flip, vertical flip, then rotation.
        /// </summary>
        private void init()
        {
            createFlipHorizontalCombo();
            createFlipVerticalCombo();
            createRotateCombo();          
        }

        /// <summary>
        /// Each flip row puts the checkbox before its bold label, while the rotation row puts its
        /// label first.
        /// </summary>
        private void createFlipHorizontalCombo()
        {
            OzGPC_List listHorizontal = createHorizontalList();

            _flipHorizontal = new OzGPC_CheckBox();
            listHorizontal.Add(_flipHorizontal);

            listHorizontal.Add_Label("Flip image horizontally").Bold = true;

            Add(listHorizontal);
        }

        private void createFlipVerticalCombo()
        {
            OzGPC_List listHorizontal = createHorizontalList();

            _flipVertical = new OzGPC_CheckBox();
            listHorizontal.Add(_flipVertical);

            listHorizontal.Add_Label("Flip image vertically").Bold = true;

            Add(listHorizontal);
        }

        private void createRotateCombo()
        {
            OzGPC_List listHorizontal = createHorizontalList();

            listHorizontal.Add_Label("Rotate:").Bold = true;

            _rotateType = new OzGPC_ComboBox_Enum<OzCameraRotateType>();
            _rotateType.CSS.Box.Width = "117px";
            _rotateType.CSSUpdate();
            listHorizontal.Add(_rotateType);

            Add(listHorizontal);
        }

        /// <summary>
        /// Shared row builder: a horizontal list with 10px spacing and vertically centred items, so
        /// each label lines up with its control.
        /// </summary>
        private OzGPC_List createHorizontalList()
        {
            OzGPC_List listHorizontal = new OzGPC_List()
            {
                Orientation=OzListItemType.Horizontal,
                ItemDistance = "10px",
            };

            listHorizontal.CSS.Box.AlignItems = BoxAlignItems.Center;
            listHorizontal.CSSUpdate();

            return listHorizontal;
        }

        #region IOzInputCollection members
        /// <summary>
        /// Displays values in the interface-view
        /// </summary>
        public void SetValue(object item, OzPropertyTreeItem ex)
        {
            // The item must be an OzRotateFlipType, because the unboxing cast throws for any other
            // type.
            var oldValue = (OzRotateFlipType)item;
            // Only the eight no-rotation and 90 degree values are decoded, so a stored value
            // always shows as NoRotate or Rotate90; any other value leaves the controls as they
            // were. For example, Rotate90FlipX checks the horizontal box, clears the vertical box
            // and selects Rotate90.
            switch (oldValue)
            {
                case OzRotateFlipType.RotateNoneFlipNone: setGPCValues(false, false, OzCameraRotateType.NoRotate);
                    return;
                case OzRotateFlipType.RotateNoneFlipX: setGPCValues(true, false, OzCameraRotateType.NoRotate);
                    return;
                case OzRotateFlipType.RotateNoneFlipY: setGPCValues(false, true, OzCameraRotateType.NoRotate);
                    return;
                case OzRotateFlipType.RotateNoneFlipXY: setGPCValues(true, true, OzCameraRotateType.NoRotate);
                    return;
                case OzRotateFlipType.Rotate90FlipNone: setGPCValues(false, false, OzCameraRotateType.Rotate90);
                    return;
                case OzRotateFlipType.Rotate90FlipX: setGPCValues(true, false, OzCameraRotateType.Rotate90);
                    return;
                case OzRotateFlipType.Rotate90FlipY: setGPCValues(false, true, OzCameraRotateType.Rotate90);
                    return;
                case OzRotateFlipType.Rotate90FlipXY: setGPCValues(true, true, OzCameraRotateType.Rotate90);
                    return;
            }
        }

        /// <summary>
        /// Does nothing once Dispose has nulled the controls.
        /// </summary>
        private void setGPCValues(bool flipHorizontal, bool flipVertical, OzCameraRotateType rotate)
        {
            if (_flipHorizontal == null || _flipVertical == null || _rotateType == null)
                return;

            _flipHorizontal.Checked = flipHorizontal;
            _flipVertical.Checked = flipVertical;
            _rotateType.Value = rotate;
        }

        /// <summary>
        /// Empty; in this class the value is built from the controls only by TryParse.
        /// </summary>
        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        { }

        /// <summary>
        /// Sets back the object-value from the interface-view
        /// </summary>
        public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
        {
            // Reads the controls directly, so this must run before Dispose nulls them. The
            // request, dictionary and reflection arguments are not used.
            bool flipHor = _flipHorizontal.Value;
            bool flipVer = _flipVertical.Value;
            OzCameraRotateType rotate = _rotateType.Value;

            // Picks the helper by checkbox pair. For example, horizontal only with Rotate180 goes
            // to FlipX and yields RotateNoneFlipY.
            if (flipHor && flipVer)
                return FlipXY(rotate, out to);
            else if (flipHor && !flipVer)
                return FlipX(rotate, out to);
            else if(!flipHor && flipVer)
                return FlipY(rotate, out to);
            else
                return NoFlip(rotate, out to);
        }

        /// <summary>
        /// Both flips are already set, so a half turn toggles them off: Rotate180 gives
        /// RotateNoneFlipNone, and Rotate270, a 90 degree turn plus a half turn, gives
        /// Rotate90FlipNone.
        /// </summary>
        private bool FlipXY(OzCameraRotateType rotate, out object to)
        {
            switch (rotate)
            {
                case OzCameraRotateType.NoRotate:
                    to = OzRotateFlipType.RotateNoneFlipXY;
                    return true;

                case OzCameraRotateType.Rotate90:
                    to = OzRotateFlipType.Rotate90FlipXY;
                    return true;

                case OzCameraRotateType.Rotate180:
                    to = OzRotateFlipType.RotateNoneFlipNone;
                    return true;

                case OzCameraRotateType.Rotate270:
                    to = OzRotateFlipType.Rotate90FlipNone;
                    return true;

                // A rotation outside the four known values yields null and false, here and in the
                // other three helpers.
                default:
                    to = null;
                    return false;
            }
        }
        /// <summary>
        /// Horizontal flip only: toggling both flips for a half turn leaves just the vertical one,
        /// so Rotate180 gives RotateNoneFlipY and Rotate270 gives Rotate90FlipY.
        /// </summary>
        private bool FlipX(OzCameraRotateType rotate, out object to)
        {
            switch (rotate)
            {
                case OzCameraRotateType.NoRotate:
                    to = OzRotateFlipType.RotateNoneFlipX;
                    return true;

                case OzCameraRotateType.Rotate90:
                    to = OzRotateFlipType.Rotate90FlipX;
                    return true;

                case OzCameraRotateType.Rotate180:
                    to = OzRotateFlipType.RotateNoneFlipY;
                    return true;

                case OzCameraRotateType.Rotate270:
                    to = OzRotateFlipType.Rotate90FlipY;
                    return true;

                default:
                    to = null;
                    return false;
            }
        }
        /// <summary>
        /// Vertical flip only: the half turn leaves just the horizontal flip, so Rotate180 gives
        /// RotateNoneFlipX and Rotate270 gives Rotate90FlipX.
        /// </summary>
        private bool FlipY(OzCameraRotateType rotate, out object to)
        {
            switch (rotate)
            {
                case OzCameraRotateType.NoRotate:
                    to = OzRotateFlipType.RotateNoneFlipY;
                    return true;

                case OzCameraRotateType.Rotate90:
                    to = OzRotateFlipType.Rotate90FlipY;
                    return true;

                case OzCameraRotateType.Rotate180:
                    to = OzRotateFlipType.RotateNoneFlipX;
                    return true;

                case OzCameraRotateType.Rotate270:
                    to = OzRotateFlipType.Rotate90FlipX;
                    return true;

                default:
                    to = null;
                    return false;
            }
        }
        /// <summary>
        /// No flips: the half turn becomes both flips, so Rotate180 gives RotateNoneFlipXY and
        /// Rotate270 gives Rotate90FlipXY.
        /// </summary>
        private bool NoFlip(OzCameraRotateType rotate, out object to)
        {
            switch (rotate)
            {
                case OzCameraRotateType.NoRotate:
                    to = OzRotateFlipType.RotateNoneFlipNone;
                    return true;

                case OzCameraRotateType.Rotate90:
                    to = OzRotateFlipType.Rotate90FlipNone;
                    return true;

                case OzCameraRotateType.Rotate180:
                    to = OzRotateFlipType.RotateNoneFlipXY;
                    return true;

                case OzCameraRotateType.Rotate270:
                    to = OzRotateFlipType.Rotate90FlipXY;
                    return true;

                default:
                    to = null;
                    return false;
            }
        }
        #endregion

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // Each control is nulled after disposal, which is the state setGPCValues checks
                // for.
                if (_flipHorizontal != null)
                {
                    _flipHorizontal.Dispose();
                    _flipHorizontal = null;
                }
                if (_flipVertical != null)
                {
                    _flipVertical.Dispose();
                    _flipVertical = null;
                }
                if (_rotateType != null)
                {
                    _rotateType.Dispose();
                    _rotateType = null;
                }

                base.Dispose();
            }
        }
    }
}
