/*
 * Editable combo box for the port name. It fills its options from OzSerialPortList once at
 * construction, again on each IndexB render, and whenever OzSerialPortPresence reports a list
 * change. A value given through SetValue is kept in configuredValue and re-selected after every
 * rebuild; without one, the first listed port is chosen. TryParse returns whatever text is in the
 * editor, so a typed name that is not in the list is accepted.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
	public class OzGPC_ComboSerialPortList_Editable : OzGPC_ComboBoxEditable, IOzInputCollection, IName
	{
    private string configuredValue;

		private void subscribePortPresence()
		{
			// The presence singleton holds a reference to this control until Dispose removes the
			// handler.
			OzSerialPortPresence.Instance.OnSerialPortListUpdated += Instance_OnSerialPortListUpdated;
		}

		private void unsubscribePortPresence()
		{
			OzSerialPortPresence.Instance.OnSerialPortListUpdated -= Instance_OnSerialPortListUpdated;
		}

		/// <summary>
		/// Rebuilds the options and then pushes the new list to the client with Refresh.
		/// </summary>
		private void Instance_OnSerialPortListUpdated(object sender, EventArgs e)
		{
			string[] _;
			refreshPortList(out _);
			this.Refresh();
		}

		public OzGPC_ComboSerialPortList_Editable() : this("", null)
		{
		}

		public OzGPC_ComboSerialPortList_Editable(string name, string nulloption = null) : base(name, nulloption)
		{
			Init();
			subscribePortPresence();
		}

		public override void Dispose()
		{
			unsubscribePortPresence();
			base.Dispose();
		}

		public override void IndexB(OzHttpRequestParams r)
		{
			string[] _;
			refreshPortList(out _);
			base.IndexB(r);
		}

		protected override List<OzHtmlHead> HeadElements()
		{
			var hl = base.HeadElements();
			hl.Add(new OzHtmlHead_CSS("SerialPortComboEditable.css"));
			return hl;
		}

		private void Init()
		{
			AddClass("SerialPortComboEditable");
			string[] _;
			refreshPortList(out _);
			InputBox.CSS.Box.Width = "400px";
			InputBox.CSSUpdate();
		}

		private void refreshPortList(out string[] ports)
		{
			this.Clear();
			ports = GetPortList();
		  // configuredValue takes priority. Without it, ports[0] is selected, and an empty list
		  // leaves Value as it was.
		  if (string.IsNullOrEmpty(this.configuredValue))
			{
				if (ports.Length > 0)
					Value = ports[0];
			}
			else
			{
				Value = this.configuredValue;
			}
		}

		private string[] GetPortList()
		{
			var ports = OzSerialPortList.GetPortList();
			foreach (var port in ports)
			{
				AddOption(port);
			}
			return ports;
		}

		public override void OnClientActionReceived(OzHttpRequestParams request)
		{
			base.OnClientActionReceived(request);
			// Copies the selected Value into the text box after the base has handled the client
			// action, so the editor shows the chosen port.
			InputBox.Value = Value;
		}

		public void SetValue(object item, OzPropertyTreeItem ex)
		{
			// With no InputBox the call returns before recording anything, so configuredValue
			// keeps its previous value.
			if (this.InputBox == null) return;
			var value = item.ToString();
		  this.configuredValue = value;
			this.InputBox.Value = value;
		}

		public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
		{
		}

		public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
		{
			// Never fails and never adds invalid values; an unusable name only shows up when
			// OzSerialPort fails to open it.
			to = TextInEditor;
			return true;
		}
	}
}
