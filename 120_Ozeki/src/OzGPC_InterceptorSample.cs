/*
 * Lays out a two-column panel for watching and steering an OzP_Interceptor. Each column has an
 * entry box for queuing a PDU, a read-only mirror of the queue, a box for the PDU being held, Let
 * go and Del buttons, a wait-time box and an Intercept checkbox. Ticking a checkbox subscribes the
 * panel to that direction's enqueue, dequeue and send or read events. While a PDU is held, its
 * text shows in the current box, and when the wait ends the OnSend or OnRead handler writes that
 * text, possibly edited, back into the PDU before it moves on.
 */
using Ozeki;

namespace Ozeki
{
    public class OzGPC_InterceptorSample : OzGPC_List
    {
        #region Fields

        /// <summary>
        /// These mirror the interceptor queues. A line is appended when a PDU is enqueued and the
        /// first line is removed when one is dequeued, which matches the queues' first-in,
        /// first-out order.
        /// </summary>
        private OzGPC_TextArea _inComingQueue;
        private OzGPC_TextArea _outGoingQueue;
        /// <summary>
        /// These show the PDU that a worker is currently waiting on. The user can edit the text
        /// before pressing Let go, and the edit is written back into the PDU.
        /// </summary>
        private OzGPC_TextBox _currentInComing;
        private OzGPC_TextBox _currentOutGoing;
        /// <summary>
        /// Entry boxes whose text the Add to queue buttons wrap in a new string PDU.
        /// </summary>
        private OzGPC_TextBox _addToOutTb;
        private OzGPC_TextBox _addToInTb;
        /// <summary>
        /// The interceptor is passed in from outside, so the panel only adds and removes its own
        /// handlers and never disposes it.
        /// </summary>
        private OzP_Interceptor _interceptor;
        private OzGPC_Button read;
        private OzGPC_CheckBox interceptInCb;
        private OzGPC_Button delCurrentInPDUBtn;
        private OzGPC_TextBox readTimeOutTb;
        private OzGPC_Button addToInBtn;
        private OzGPC_Button addToOutBtn;
        private OzGPC_CheckBox interceptOutCb;
        private OzGPC_TextBox writeTimeOutTb;
        private OzGPC_Button send;
        private OzGPC_Button delCurrentOutPDUBtn;


        #endregion

        #region Constructors

        public OzGPC_InterceptorSample(OzP_Interceptor interceptor)
        {
            // The outgoing column is added first and the incoming column second, 40px apart; each
            // column is 45% wide.
            this.Orientation = OzListItemType.Horizontal;
            this.ItemDistance = "40px";
            _interceptor = interceptor;
            Add(InitOutGoingPanel());
            Add(InitIncomingPanel());
        }



        #endregion

        #region Events

        /// <summary>
        /// Called by the read worker after the wait ends through Let go, Del or the timeout, and
        /// before the PDU is passed on, so edits in the current box take effect. A string PDU takes
        /// the text directly. Any other PDU has its bytes replaced by the bytes that
        /// CyneTraStrings.StringToByteArray derives from the text, and a PDU that is not an OzPDU
        /// makes the cast throw into the worker's catch.
        /// </summary>
        private void OnRead(object sender, OzPDUArgs data)
        {
            string v = _currentInComing!.Value!;
            if (data.PDU is OzPDUString)
            {
                (data.PDU as OzPDUString)!.Str = v;
            }
            else
            {
                ((OzPDU)data.PDU!).Bytes = new OzPDU(CyneTraStrings.StringToByteArray(v)).Bytes;
            }
            // The box stays empty until the next dequeue fills it.
            _currentInComing.Clear();
        }

        /// <summary>
        /// The outgoing counterpart of OnRead. The write worker calls it before
        /// SendDataToLayerBelow, so the edited text is what gets sent.
        /// </summary>
        private void OnSend(object sender, OzPDUArgs data)
        {

            string v = _currentOutGoing!.Value!;
            if (data.PDU is OzPDUString)
            {
                (data.PDU as OzPDUString)!.Str = v;
            }
            else
            {
                ((OzPDU)data.PDU!).Bytes = new OzPDU(CyneTraStrings.StringToByteArray(v)).Bytes;
            }
            _currentOutGoing.Clear();
        }

        /// <summary>
        /// Raised when the write worker takes a PDU off the queue and starts holding it: the top
        /// line of the mirror is removed and the PDU's text moves into the current box.
        /// </summary>
        private void OnRemoveFromOutgoingQueue(object sender, OzPDUArgs data)
        {
            _outGoingQueue.RemoveFirstLine();
            _currentOutGoing.Value = data.PDU!.ToString()!;
            _currentOutGoing.Refresh();
        }

        private void OnRemoveFromIncomingQueue(object sender, OzPDUArgs data)
        {
            _inComingQueue.RemoveFirstLine();
            _currentInComing.Value = data.PDU!.ToString()!;
            _currentInComing.Refresh();
        }

        /// <summary>
        /// Raised from SendDataAsync on the caller's thread, right after the PDU is enqueued.
        /// </summary>
        private void OnAddToOutgoingQueue(object sender, OzPDUArgs data)
        {
            _outGoingQueue.AppendLine(data.PDU!.ToString()!);
            _outGoingQueue.Refresh();
        }

        private void OnAddToIncomingQueue(object sender, OzPDUArgs data)
        {
            _inComingQueue.AppendLine(data.PDU!.ToString()!);
            _inComingQueue.Refresh();
        }

        /// <summary>
        /// Sets the delete flag and wakes the worker. The held PDU still goes through OnRead but is
        /// not handed on.
        /// </summary>
        private void DelCurrentInPDUBtn_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _interceptor.DelCurrentInPDU();
        }

        private void DelCurrentOutPDUBtn_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _interceptor.DelCurrentOutPDU();
        }

        /// <summary>
        /// Ends the wait early so the held outgoing PDU moves on at once instead of after the
        /// timeout.
        /// </summary>
        private void Send_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _interceptor.SendCurrentOutPDU();
        }

        private void Read_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _interceptor.ReceiveCurrentInPDU();
        }

        /// <summary>
        /// Only whole numbers change the timeout. Text such as "abc" or "2.5" is ignored and the
        /// previous value stays. Entering "3" makes each later PDU wait up to 3000 ms, because the
        /// worker reads the property for every item. Entering "-1" makes WaitOne wait until a
        /// button is pressed.
        /// </summary>
        private void WriteTimeOutTb_OnChange(object sender, OzAjaxUpdateArgs_WithItemT<string> e)
        {
            if (int.TryParse(e.Item, out int newVal))
            {
                _interceptor.WriteTimeOut = newVal;
            }
        }

        /// <summary>
        /// Same parsing rule for the incoming wait time.
        /// </summary>
        private void ReadTimeOutTb_OnChange(object sender, OzAjaxUpdateArgs_WithItemT<string> e)
        {
            if (int.TryParse(e.Item, out int newVal))
            {
                _interceptor.ReadTimeOut = newVal;
            }
        }

        #endregion

        #region Virtual Methods

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }
                // Removing a handler that was never added leaves the delegate unchanged, so this
                // step is valid even if neither checkbox was ever ticked.
                if (_interceptor is not null)
                {
                    _interceptor.OnEnqueueOutgoing -= OnAddToOutgoingQueue;
                    _interceptor.OnDequeueOutgoing -= OnRemoveFromOutgoingQueue;
                    _interceptor.OnEnqueueIncoming -= OnAddToIncomingQueue;
                    _interceptor.OnDequeueIncoming -= OnRemoveFromIncomingQueue;
                    _interceptor.OnSend -= OnSend;
                    _interceptor.OnRead -= OnRead;
                }
                // Each control's handlers are detached before the control is disposed and the
                // field is set to null, so the null checks skip the control on any later pass.
                if (addToOutBtn != null)
                {
                    addToOutBtn.JS.OnClick -= AddToOutBtn_OnClick;
                    addToOutBtn.Dispose();
                    addToOutBtn = null;
                }
                if (interceptOutCb != null)
                {
                    interceptOutCb.OnChecked -= InterceptOutCb_OnChecked;
                    interceptOutCb.OnUnChecked -= InterceptOutCb_OnUnChecked;
                    interceptOutCb.Dispose();
                    interceptOutCb = null;
                }
                if (writeTimeOutTb != null)
                {
                    writeTimeOutTb.OnInputValueChanged -= WriteTimeOutTb_OnChange;
                    writeTimeOutTb.Dispose();
                    writeTimeOutTb = null;
                }
                if (send != null)
                {
                    send.JS.OnClick -= Send_OnClick;
                    send.Dispose();
                    send = null;
                }
                if (delCurrentOutPDUBtn != null)
                {
                    delCurrentOutPDUBtn.JS.OnClick -= DelCurrentOutPDUBtn_OnClick;
                    delCurrentOutPDUBtn.Dispose();
                    delCurrentOutPDUBtn = null;
                }
                if (read != null)
                {
                    read.JS.OnClick -= Read_OnClick;
                    read.Dispose();
                    read = null;
                }
                if (interceptInCb != null)
                {
                    interceptInCb.OnChecked -= InterceptInCb_OnChecked;
                    interceptInCb.OnUnChecked -= InterceptInCb_OnUnChecked;
                    interceptInCb.Dispose();
                    interceptInCb = null;
                }
                if (delCurrentInPDUBtn != null)
                {
                    delCurrentInPDUBtn.JS.OnClick -= DelCurrentInPDUBtn_OnClick;
                    delCurrentInPDUBtn.Dispose();
                    delCurrentInPDUBtn = null;
                }
                if (readTimeOutTb != null)
                {
                    readTimeOutTb.OnInputValueChanged -= ReadTimeOutTb_OnChange;
                    readTimeOutTb.Dispose();
                    readTimeOutTb = null;
                }
                if (addToInBtn != null)
                {
                    addToInBtn.JS.OnClick -= AddToInBtn_OnClick;
                    addToInBtn.Dispose();
                    addToInBtn = null;
                }
                base.Dispose();
            }

        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the incoming column from top to bottom: title, current PDU box, Let go and Del
        /// row, wait-time box, Intercept row, queue mirror, then the entry box and Add button. The
        /// readPanel variable is reused for the Intercept row after the button row has been added.
        /// </summary>
        private OzGPC InitIncomingPanel()
        {
            OzGPC_List inputGroup = new OzGPC_List();
            inputGroup.Orientation = OzListItemType.Vertical;
            inputGroup.ItemDistance = "20px";
            inputGroup.CSS.Box.Width = "45%";
            inputGroup.CSSUpdate();
            inputGroup.Add_Title("Incoming");
            inputGroup.Add_Label("Current PDU");
            _currentInComing = new();
            _currentInComing.CSS.Box.MinHeight = "40px";
            _currentInComing.CSS.Box.Width = "100%";
            _currentInComing.CSSUpdate();
            inputGroup.Add(_currentInComing);
            OzGPC_List readPanel = new OzGPC_List();
            readPanel.Orientation = OzListItemType.Horizontal;
            read = new OzGPC_Button("Let go");
            read.JS.OnClick += Read_OnClick;
            readPanel.Add(read);
            delCurrentInPDUBtn = new OzGPC_Button("Del");
            delCurrentInPDUBtn.JS.OnClick += DelCurrentInPDUBtn_OnClick;
            readPanel.Add(delCurrentInPDUBtn);
            inputGroup.Add(readPanel);
            inputGroup
            .Add_Label(text: "Auto: (sec)");
            // Starts with the interceptor's current ReadTimeOut, for example "0" for an
            // interceptor built from the name-only config.
            readTimeOutTb = new OzGPC_TextBox("autoDeleteOut", _interceptor.ReadTimeOut.ToString());
            readTimeOutTb.OnInputValueChanged += ReadTimeOutTb_OnChange;
            inputGroup.Add(readTimeOutTb);
            // Starts unticked, and nothing in the constructor subscribes, so no incoming events
            // reach the panel until this box is ticked.
            interceptInCb = new OzGPC_CheckBox("InterceptIn");
            interceptInCb.OnChecked += InterceptInCb_OnChecked;
            interceptInCb.OnUnChecked += InterceptInCb_OnUnChecked;
            readPanel = new OzGPC_List();
            readPanel.Orientation = OzListItemType.Horizontal;
            readPanel.Add(new OzGPC_Label("Intercept"));
            readPanel.Add(interceptInCb);
            inputGroup.Add(readPanel);
            inputGroup
            .Add_Label("Queue");
            _inComingQueue = new();
            _inComingQueue.CSS.Box.Width = "100%";
            _inComingQueue.CSSUpdate();
            // Disabled so the user cannot edit it; its content changes only through the enqueue
            // and dequeue handlers.
            _inComingQueue.Enabled = false;
            inputGroup.Add(_inComingQueue);
            addToInBtn = new OzGPC_Button("Add to queue");
            addToInBtn.JS.OnClick += AddToInBtn_OnClick;
            _addToInTb = new();
            _addToInTb.CSS.Box.MinHeight = "40px";
            _addToInTb.CSS.Box.Width = "100%";
            _addToInTb.CSSUpdate();
            inputGroup.Add(_addToInTb);
            inputGroup.Add(addToInBtn);


            return inputGroup;
        }

        /// <summary>
        /// Unsubscribing stops the mirror and stops edits from being written back. The worker still
        /// waits ReadTimeOut seconds for each PDU, because the wait does not depend on these
        /// handlers. Both boxes are cleared.
        /// </summary>
        private void InterceptInCb_OnUnChecked(object sender, OzEventArgs<OzHttpRequestParams> e)
        {
            _interceptor.OnEnqueueIncoming -= OnAddToIncomingQueue;
            _interceptor.OnDequeueIncoming -= OnRemoveFromIncomingQueue;
            _interceptor.OnRead -= OnRead;
            _currentInComing.Clear();
            _inComingQueue.Clear();
        }

        /// <summary>
        /// Subscribes the three incoming handlers. PDUs queued before the box was ticked are not
        /// added to the mirror.
        /// </summary>
        private void InterceptInCb_OnChecked(object sender, OzEventArgs<OzHttpRequestParams> e)
        {
            _interceptor.OnEnqueueIncoming += OnAddToIncomingQueue;
            _interceptor.OnDequeueIncoming += OnRemoveFromIncomingQueue;
            _interceptor.OnRead += OnRead;
        }

        /// <summary>
        /// Builds the outgoing column: title, entry box and Add button, queue mirror, Intercept
        /// row, wait-time box, current PDU box, then the Let go and Del row.
        /// </summary>
        private OzGPC InitOutGoingPanel()
        {
            OzGPC_List outGoingGroup = new OzGPC_List();
            outGoingGroup.Orientation = OzListItemType.Vertical;
            outGoingGroup.ItemDistance = "20px";
            outGoingGroup.CSS.Box.Width = "45%";
            outGoingGroup.CSSUpdate();
            addToOutBtn = new OzGPC_Button("Add to queue");
            addToOutBtn.JS.OnClick += AddToOutBtn_OnClick;
            _addToOutTb = new();
            _addToOutTb.CSS.Box.MinHeight = "40px";
            _addToOutTb.CSS.Box.Width = "100%";
            _addToOutTb.CSSUpdate();
            outGoingGroup.Add_Title("Outgoing");
            outGoingGroup.Add(_addToOutTb);
            outGoingGroup.Add(addToOutBtn);
            outGoingGroup.Add_Label("Queue");
            _outGoingQueue = new();
            _outGoingQueue.CSS.Box.Width = "100%";
            _outGoingQueue.CSSUpdate();
            _outGoingQueue.Enabled = false;
            outGoingGroup.Add(_outGoingQueue);
            interceptOutCb = new OzGPC_CheckBox("InterceptOut");
            interceptOutCb.OnChecked += InterceptOutCb_OnChecked;
            interceptOutCb.OnUnChecked += InterceptOutCb_OnUnChecked;
            OzGPC_List subGroup = new OzGPC_List();
            subGroup.Orientation = OzListItemType.Horizontal;
            subGroup.Add(new OzGPC_Label("Intercept"));
            subGroup.Add(interceptOutCb);
            outGoingGroup.Add(subGroup);
            outGoingGroup
            .Add_Label(text: "Auto: (sec)");
            // Starts with the interceptor's current WriteTimeOut.
            writeTimeOutTb = new OzGPC_TextBox("autoDeleteOut", _interceptor.WriteTimeOut.ToString());
            writeTimeOutTb.OnInputValueChanged += WriteTimeOutTb_OnChange;
            outGoingGroup.Add(writeTimeOutTb);
            outGoingGroup.Add_Label("Current PDU");
            _currentOutGoing = new();
            _currentOutGoing.CSS.Box.MinHeight = "40px";
            _currentOutGoing.CSS.Box.Width = "100%";
            _currentOutGoing.CSSUpdate();
            outGoingGroup.Add(_currentOutGoing);
            subGroup = new OzGPC_List();
            subGroup.Orientation = OzListItemType.Horizontal;
            send = new OzGPC_Button("Let go");
            send.JS.OnClick += Send_OnClick;
            subGroup.Add(send);
            delCurrentOutPDUBtn = new OzGPC_Button("Del");
            delCurrentOutPDUBtn.JS.OnClick += DelCurrentOutPDUBtn_OnClick;
            subGroup.Add(delCurrentOutPDUBtn);
            outGoingGroup.Add(subGroup);

            return outGoingGroup;
        }

        /// <summary>
        /// Wraps the entry text in an OzPDUString and queues it as if it had arrived from the layer
        /// below.
        /// </summary>
        private void AddToInBtn_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _interceptor.ReceiveDataAsync(new OzPDUString(_addToInTb.Value));
        }

        /// <summary>
        /// Queues the entry text as if the layer above had sent it; after its wait it goes to the
        /// layer below.
        /// </summary>
        private void AddToOutBtn_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            _interceptor.SendDataAsync(new OzPDUString(_addToOutTb.Value));
        }

        /// <summary>
        /// The outgoing counterpart of InterceptInCb_OnUnChecked. The WriteTimeOut wait still
        /// applies to each PDU.
        /// </summary>
        private void InterceptOutCb_OnUnChecked(object sender, OzEventArgs<OzHttpRequestParams> e)
        {
            _interceptor.OnEnqueueOutgoing -= OnAddToOutgoingQueue;
            _interceptor.OnDequeueOutgoing -= OnRemoveFromOutgoingQueue;
            _interceptor.OnSend -= OnSend;
            _currentOutGoing.Clear();
            _outGoingQueue.Clear();
        }

        /// <summary>
        /// Subscribes the outgoing handlers, including OnSend so that edits are written back.
        /// </summary>
        private void InterceptOutCb_OnChecked(object sender, OzEventArgs<OzHttpRequestParams> e)
        {
            _interceptor.OnEnqueueOutgoing += OnAddToOutgoingQueue;
            _interceptor.OnDequeueOutgoing += OnRemoveFromOutgoingQueue;
            _interceptor.OnSend += OnSend;
        }

        #endregion
    }
}
