/*
 * Builds a manual product activation panel. The panel is a vertical list holding a heading, an
 * instruction text, a two-row table with the serial number and system ID, a code text area, and
 * Back and Activate buttons, all wrapped in a center list. The constructor builds the controls
 * once. Each request through IndexB reloads the system ID from the licensing hardware and resets
 * the layout and the entered code. Dispose releases the child controls under the shared SYNC lock.
 */
using Ozeki.Libs.Rest;

namespace Ozeki
{
    public class OzGPC_ProductActivationEmail : OzGPC_List
    {
        private OzGPC_Table _informTable;
        public OzGPC_TextArea _tbCode;
        
        private OzGPC_Label _lbSerialNumber;
        private OzGPC_Label _lbHardwareId;
        
        private OzGPC_List _centerList;
        private OzGPC_List _activationList;

        public OzGPC_Button ButtonActivate;

        public OzGPC_Label LabelSerial;

        public OzGPC_Button ButtonBack;

        public OzGPC_ProductActivationEmail(string publicKey, OzLicenseInfo licenseInfo)
        {
            // LabelSerial is created first because CreateInformTable, called while the activation
            // list is built, adds it to the table's first row.
            LabelSerial = new OzGPC_Label();

         
            OzGPC list_rightSide = CreateManualActivationList();
            this._centerList = new OzGPC_List();
            // The activation list takes the center list's full width, with automatic height.
            this._centerList.Add(list_rightSide, "100%", "auto");
            this.Add(this._centerList);

            // Places children at the start of the cross axis instead of stretching them.
            this.CSS.Box.AlignItems = BoxAlignItems.Flex_Start;

            this.CSSUpdate();
        }

        /// <summary>
        /// Adds two rows, each with a caption cell and a value cell: LabelSerial for the serial
        /// number and _lbHardwareId for the system ID. Both labels must already be assigned before
        /// this runs.
        /// </summary>
        private void CreateInformTable()
        {
            _informTable = new OzGPC_Table();
            _informTable.CSS.Box.Width = "100%";
            _informTable.CSSUpdate();

            this._informTable.AddRow();
            this._informTable.AddItem_Label("Serial number:", "auto", "auto");
            this._informTable.AddItem(this.LabelSerial);
            
            this._informTable.AddRow();
            this._informTable.AddItem_Label("System ID: ", "auto", "auto");
            this._informTable.AddItem(this._lbHardwareId);
        }

         private OzGPC CreateManualActivationList()
        {
            OzGPC_Label lbActivate_Manual = new OzGPC_Label("Manual activation");
            lbActivate_Manual.CSS.Text.FontWeight = OzFontWeight.Bold;
            lbActivate_Manual.CSS.Text.FontSize = "24px";
            lbActivate_Manual.CSSUpdate();


            string activationSiteUrl = @"<a href=""https://activation.example"" target=_blank>https://activation.example</a>";
            OzGPC_Label lbInfoText = new OzGPC_Label("Please use the following information to create<br />your activation code at " + activationSiteUrl);
            // The hardware ID label is created here, before CreateInformTable, because that table
            // places it in its second row.
            this._lbHardwareId = new OzGPC_Label(OzFeatureLicensing.Instance.Hardware.ID);
            this._lbHardwareId.CSS.Text.FontWeight = OzFontWeight.Bold;
            this._lbHardwareId.CSSUpdate();

            CreateInformTable();

            OzGPC_Label lbEnter = new OzGPC_Label("Please enter the activation code:");

            _tbCode = new OzGPC_TextArea("code", "", "", 6, 35, 340, true);
            // With resizing turned off, the code box keeps the fixed 75px height and full width
            // set below.
            _tbCode.CSS.Basic.Resize = BasicUIResize.None;
            _tbCode.CSS.Box.Width = "100%";
            _tbCode.CSS.Box.Height = "75px";
            _tbCode.CSSUpdate();

            this.ButtonActivate = new OzGPC_Button("Activate");
            this.ButtonActivate.CSS.Box.Width = "80px";
            this.ButtonActivate.CSSUpdate();


            this.ButtonBack = new OzGPC_Button("Back");
            // A zero left margin with an auto right margin keeps Back at the left edge of the
            // horizontal button row and pushes Activate to the right.
            this.ButtonBack.CSS.Box.MarginLeft = "0px";
            this.ButtonBack.CSS.Box.MarginRight = "auto";
            this.ButtonBack.CSS.Box.Width = "80px";
            this.ButtonBack.CSSUpdate();


            this._activationList = new OzGPC_List();
            this._activationList.Orientation = OzListItemType.Vertical;
            this._activationList.CSS.Box.Padding = "0 3px";
            this._activationList.CSSUpdate();

            this._activationList.Add(lbActivate_Manual);
            this._activationList.Add(lbInfoText);
            this._activationList.Add(_informTable);
            this._activationList.Add(lbEnter);
            this._activationList.Add(_tbCode);


            OzGPC_List list_btns = new OzGPC_List();
            list_btns.Orientation = OzListItemType.Horizontal;
            list_btns.AddItems(this.ButtonBack, this.ButtonActivate);
            this._activationList.Add(list_btns);


            // The same list is kept in _activationList so that DefaultLayout can restyle it on
            // later requests.
            return this._activationList;
        }


        public override void IndexB(OzHttpRequestParams r)
        {
            // The system ID is read again on every request, so the label shows the current
            // hardware value. It is redrawn at once only when the request forces a refresh.
            this._lbHardwareId.Text = OzFeatureLicensing.Instance.Hardware.ID;
            if (r.ForceRefresh)
                _lbHardwareId.Refresh();

            // The layout is reset before the base class handles the request.
            DefaultLayout();
            base.IndexB(r);
        }

        public void DefaultLayout()
        {
            // Removes any flex-grow from the activation list and reapplies its style. It then
            // empties the code area so an earlier entry does not show again.
            this._activationList.CSS.Box.RemoveCSS(BoxPropertiesEnum.FlexGrow);
            this._activationList.RefreshStyle();
            this._tbCode.Value = string.Empty;
            this._tbCode.Refresh();
        }
        public override void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                // The IsDisposed check is repeated inside the lock so that two concurrent calls
                // cannot both dispose the children. Each field is set to null after it is
                // disposed, and base.Dispose runs last while the lock is still held.
                if (this.IsDisposed)
                {
                    return;
                }
                if (this.ButtonActivate != null)
                {
                    ButtonActivate.Dispose();
                    ButtonActivate = null;
                }
                if (this._tbCode != null)
                {
                    _tbCode.Dispose();
                    _tbCode = null;
                }
                if (this._lbSerialNumber != null)
                {
                    _lbSerialNumber.Dispose();
                    _lbSerialNumber = null;
                }
                if (this._lbHardwareId != null)
                {
                    _lbHardwareId.Dispose();
                    _lbHardwareId = null;
                }
                if (this._centerList != null)
                {
                    _centerList.Dispose();
                    _centerList = null;
                }
                if (this._activationList != null)
                {
                    _activationList.Dispose();
                    _activationList = null;
                }
                if (this.ButtonBack != null)
                {
                    ButtonBack.Dispose();
                    ButtonBack = null;
                }
                if (this.LabelSerial != null)
                {
                    LabelSerial.Dispose();
                    LabelSerial = null;
                }
                if (this._informTable != null)
                {
                    _informTable.Dispose();
                    _informTable = null;
                }
                base.Dispose();
            }
        }
    }
}
