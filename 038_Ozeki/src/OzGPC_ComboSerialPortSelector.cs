/*
 * Form control for choosing a serial port: a horizontal row with a port combo box and a button
 * that reloads the available ports. SetValue remembers the stored port name and adds it to the
 * combo if that port is not currently listed, so a saved value survives when the device is absent.
 * The refresh button re-applies the remembered name after reloading. TryParse returns whatever the
 * combo holds. Dispose releases both children under the lock.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    internal class OzGPC_ComboSerialPortSelector : OzGPC_List, IOzInputCollection, IName
    {
        private OzGPC_ComboSerialPortList _serialCombo;
        private OzGPC_Button _refreshPortListButton;
        private string _originalPortName;

        public OzGPC_ComboSerialPortSelector()
        {
            base.Orientation = OzListItemType.Horizontal;
            this.ItemDistance = "10px";
            initSerialCombo();
            initRefreshPortListButton();

            base.Add(_serialCombo);
            base.Add(_refreshPortListButton);
        }

        private void initSerialCombo()
        {
            _serialCombo = new OzGPC_ComboSerialPortList();
        }

        private void initRefreshPortListButton()
        {
            _refreshPortListButton = new OzGPC_Button("Refresh port list");
            _refreshPortListButton.JS.OnClick += refreshPortListButton_OnClick;
        }

        private void refreshPortListButton_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // After the port list is reloaded, the remembered name is added back if it is missing,
            // selected again, and the combo is redrawn. With no remembered name, the reloaded list
            // is left as it is.
            _serialCombo.RefreshPortList();

            if (string.IsNullOrEmpty(_originalPortName)) return;

            if (!_serialCombo.ContainsOptionValue(_originalPortName))
                _serialCombo.AddOption(_originalPortName);

            _serialCombo.SetValue(_originalPortName);
            _serialCombo.Refresh();
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC) {
                // This check is repeated inside the lock, so concurrent calls dispose the children
                // and the base only once.
                if (IsDisposed) return;
                disposeSerialCombo();
                disposeRefreshPortListButton();
                base.Dispose();
            }
        }

        private void disposeSerialCombo()
        {
            if (_serialCombo == null)
                return;
            _serialCombo.Dispose();
            _serialCombo = null;
        }

        private void disposeRefreshPortListButton()
        {
            if (_refreshPortListButton == null)
                return;
            // The click handler is detached before disposal, so the button no longer holds a
            // reference back to this control.
            if (_refreshPortListButton.JS != null)
                _refreshPortListButton.JS.OnClick -= refreshPortListButton_OnClick;
            _refreshPortListButton.Dispose();
            _refreshPortListButton = null;
        }

        public string Name { get; set; }

        public void SetValue(object value, OzPropertyTreeItem ex)
        {
            string portName = value as string;
            // A non-string value is ignored and keeps the previous name. An empty string is
            // remembered but not added to the combo, so a later refresh keeps whatever the
            // reloaded list selects.
            if(portName == null) return;

            _originalPortName = portName;

            if (string.IsNullOrEmpty(portName)) return;

            if (!_serialCombo.ContainsOptionValue(portName))
                _serialCombo.AddOption(portName);

            _serialCombo.SetValue(portName);
        }

        public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
        {
            // This always succeeds and reports no invalid values. The result is the combo's
            // current value, not anything read from the request dictionary.
            to = _serialCombo.Value;
            return true;
        }

        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
        }
    }
}
