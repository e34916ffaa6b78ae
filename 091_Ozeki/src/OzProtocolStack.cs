using System;
using System.Collections.Generic;

namespace Ozeki
{
  /// <summary>
  /// A connection set defines a protocl stack what can contain one or more transport protocols. <see cref="Push(OzP)" /><code lang="cs">
  /// OzConf_x config = new OzConf_x();
  /// OzProtocolStack provider = new OzProtocolStack(config);
  /// OzSerialPort com = new OzSerialPort(provider);
  /// provider.Push(new OzProtocol_x(config));
  /// </code><code lang="py">
  /// oz_config = OzConf_x()
  /// connection_set = OzProtocolStack(oz_config)
  /// serial_port = OzSerialPort(connection_set)
  /// connection_set.AddLayerAbove(OzProtocol_x(oz_config))
  /// </code>
  /// A connection set is also a protocol what can be used as an abstraction
  /// <code lang="cs">
  /// OzConf_x config = new OzConf_x();
  /// OzProtocolStack provider = new OzProtocolStack(config);
  /// OzProtocol_x x = new OzProtocol_x(config);
  /// OzProtocol_y y = new OzProtocol_y(config);
  /// provider.Push(x);
  /// provider.Push(y);
  /// OzSerialPort com = new OzSerialPort(provider);
  /// </code><code lang="py">
  /// oz_config = OzConf_x()
  /// x = OzProtocol_x(oz_config)
  /// y = OzProtocol_y(oz_config)
  /// connection_set = OzProtocolStack(oz_config)
  /// connection_set.Push(x)
  /// connection_set.Push(y)
  /// serial_port = OzSerialPort(connection_set)
  /// </code>
  /// The protocols cannot be connected directly. The serial port must be connected before sending date. <code lang="cs">
  /// com.Connect();
  /// provider.SendData("Hello");
  /// </code><code lang="py">
  /// com.Connect();
  /// connection_set.SendData("Hello");
  /// </code>
  /// </summary>
  [OzA_NiceTypeName("Protocol Stack")]
  public class OzProtocolStack : OzP
  {
    private string _name;

    const string PropName_Name = "Name";

    /// <summary>
    /// The protocol name of the protocol like SMPP or SMGP.
    /// </summary>
    public override string ProtocolName
    {
      get
      {
        return "Protocol stack";
      }
    }

    /// <summary>
    /// The source of the Ozeki.OzLogger.        
    /// </summary>
    public override OzLogSource LogSource
    {
      get
      {
        return M.LogSource;
      }
      set
      {
        M.LogSource = value;
        // Passes the new log source down to every layer so the whole stack logs to one place.
        foreach (OzP protocol in TransportLayers)
        {
          protocol.LogSource = value;
        }
      }
    }

    /// <summary>
    /// Returns the name of the connection set
    /// </summary>
    public override string Name
    {
      get
      {
        if (!string.IsNullOrEmpty(_name))
        {
          return _name;
        }

        // With no explicit name, the name comes from the bottom layer. Example: "<type name>
        // (<layer name>)".
        if (BottomLayer != null)
        {
          return BottomLayer.M.EntityDescription.NiceTypeName + " (" + BottomLayer.Name + ")";
        }
        else
        {
          return "";
        }

      }
      set
      {
        _name = value;
        CallOnPropertyChanged(PropName_Name);
      }
    }

    private OzClientManager _clientManager;
    private bool privateClientManager = false;

    /// <summary>
    /// This object is used for IP connections. Typically the <see cref="Ozeki.OzTCP"/> layer is under the stack, so this
    /// object is needed for sending data back through the IP connection when a single client is used.
    /// </summary>
    public override OzClientManager ClientManager
    {
      get
      {
        return _clientManager;
      }

      set
      {
        // Only a manager this stack created is disposed on replacement; one passed in by a caller
        // is left for its owner.
        if (_clientManager != null && privateClientManager)
        {
          _clientManager.Dispose();
          _clientManager = null;
          privateClientManager = false;
        }

        _clientManager = value;
      }
    }

    /// <summary>
    /// Returns the name of the connection set.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      if (!string.IsNullOrEmpty(Name))
      {
        return "Protocol stack: " + Name;
      }
      return "Protocol stack";
    }


    /// <summary>
    /// Does the protocol specific connect operation when the Connect method is called in background thread.
    /// </summary>
    protected override OzConnectionState PerformConnect()
    {
      OzP top = LayerTop;
      if (top == null)
      {
        return OzConnectionState.Disconnected;
      }
      else
      {
        // Connects the top layer only. The layers below are expected to be connected through that
        // layer.
        top.Connect();
        // Returns the state straight after Connect, which may still be an intermediate one.
        return top.ConnectionState;
      }
    }

    /// <summary>
    /// Performs the protocol specific disconnect operation
    /// </summary>
    protected override void PerformDisconnect()
    {
      if (LayerTop == null)
      {
        return;
      }
      LayerTop.Disconnect("", true);
    }


    /// <summary>
    /// Unsubscribes the events of the specified protocol layer.
    /// </summary>
    /// <param name="layer">The layer to subscribe</param>
    protected void unsubscribeFromConnectionEvents(OzP layer)
    {
      if (layer == null)
      {
        return;
      }
      layer.OnConnecting -= this.LayerBelow_onConnecting;
      layer.OnConnected -= this.LayerBelow_onConnected;
      layer.OnDisconnecting -= this.layerBelow_onDisconnecting;
      layer.OnDisconnected -= this.layerBelow_onDisconnected;
    }

    /// <summary>
    /// Subscribes events of the specified protocol layer
    /// </summary>
    /// <param name="layer">The layer to subscribe</param>
    protected void subscribeToConnectionEvents(OzP layer)
    {
      // Adding handlers twice for the same layer would double every state change, so each
      // subscribe needs a matching unsubscribe.
      layer.OnConnecting += this.LayerBelow_onConnecting;
      layer.OnConnected += this.LayerBelow_onConnected;
      layer.OnDisconnecting += this.layerBelow_onDisconnecting;
      layer.OnDisconnected += this.layerBelow_onDisconnected;
    }

    private void layerBelow_onDisconnected(object sender, OzConnEventArgs e)
    {
      // The stack's state mirrors the state of the layer it is subscribed to, which is the top
      // layer after Push.
      SetConnectionState(OzConnectionState.Disconnected);
    }

    private void layerBelow_onDisconnecting(object sender, OzConnEventArgs e)
    {
      SetConnectionState(OzConnectionState.Disconnecting);
    }

    private void LayerBelow_onConnected(object sender, EventArgs e)
    {
      SetConnectionState(OzConnectionState.Connected);
    }

    private void LayerBelow_onConnecting(object sender, EventArgs e)
    {
      SetConnectionState(OzConnectionState.Connecting);
    }


    /// <summary>
    /// OnProtocolAdded event is called when a new Transport Layer (Protocol) is added to the Connection Set.
    /// </summary>
    public event EventHandler<OzConnEventArgs> OnTransportLayerAdded;

    /// <summary>
    /// Calls the OnProtocolAdded event.
    /// </summary>
    /// <param name="protocol"></param>
    public void CallOnTransportLayerAdded(OzP protocol)
    {
      OnTransportLayerAdded.Raise(this, new OzConnEventArgs(protocol));
    }

    /// <summary>
    /// OnProtocolRemoved event is called when the transport layer is removed from the Connection Set.
    /// </summary>
    public event EventHandler<OzConnEventArgs> OnTransportLayerRemoved;

    /// <summary>
    /// Calls the OnProtocolRemoved event.
    /// </summary>
    /// <param name="protocol"></param>
    public void CallOnTransportLayerRemoved(OzP protocol)
    {
      OnTransportLayerRemoved.Raise(this, new OzConnEventArgs(protocol));
    }


    List<OzP> _transportLayers = null;

    /// <summary>
    /// Returns the collection of transport layers in the connection set
    /// <code lang="cs">
    /// protocol_stack.TransportLayers.Add(protocol);
    /// </code><code lang="py">
    /// protocol_stack.TransportLayers.Add(protocol)
    /// </code>
    /// </summary>
    [OzA_Fork(OzA_Fork.ForkMode.CopySerialized, Mode = OzA_Fork.ForkMode.Ignore)]
    public List<OzP> TransportLayers
    {
      get
      {
        return _transportLayers ?? (_transportLayers = new List<OzP>());
      }

      set
      {
        _transportLayers = value;
      }
    }

    /// <summary>
    /// Returns the very toplevel layer which should be connected 
    /// <code lang="cs">
    /// protocol_stack.LayerTop.Connect();
    /// </code><code lang="py">
    /// protocol_stack.LayerTop.Connect()
    /// </code>
    /// </summary>
    public OzP LayerTop
    {
      get
      {
        if (TransportLayers.Count == 0)
        {
          return null;
        }

        // Same as TopLayer: the last item of the list is the top.
        return TransportLayers[TransportLayers.Count - 1];
      }
    }

    /// <summary>
    /// Returns the bottom layer on top of which the other protocols are connected.
    /// All protocols have a NULL bottom layer by default, but can have one added to it.
    /// This can be any type of OzProtocol, but having a TCP/IP (OzClientProvider etc.), SerialPort (OzSerialPortProvider) etc. is important so these can connect to the near-by systems.
    /// <code lang="cs">
    /// protocol_stack.LayerBottom.Connect();
    /// </code><code lang="py">
    /// protocol_stack.LayerBottom.Connect()
    /// </code>
    /// </summary>
    public OzP LayerBottom
    {
      get
      {
        if (TransportLayers.Count == 0)
        {
          return null;
        }
        return TransportLayers[0];
      }
    }

    /// <summary>
    /// Returns the very toplevel layer which should be connected 
    /// <code lang="cs">
    /// protocol_stack.TopLayer.Connect();
    /// </code><code lang="py">
    /// protocol_stack.TopLayer.Connect()
    /// </code>
    /// </summary>
    public OzP TopLayer
    {
      get
      {
        if (TransportLayers.Count == 0)
        {
          return null;
        }
        return TransportLayers[TransportLayers.Count - 1];
      }
    }
    /// <summary>
    /// Returns the bottom layer on top of which the other protocols are connected.
    /// This can be any type of OzProtocol, but having a TCP/IP (OzClientProvider etc.), SerialPort (OzSerialPortProvider) etc. is important so these can connect to the near-by systems.
    /// <code lang="cs">
    /// protocol_stack.BottomLayer.Connect();
    /// </code><code lang="py">
    /// protocol_stack.BottomLayer.Connect()
    /// </code>
    /// </summary>
    public OzP BottomLayer
    {
      get
      {
        if (TransportLayers.Count == 0)
        {
          return null;
        }

        return TransportLayers[0];
      }
    }

    /// <summary>
    /// Returns the transport layer above what this object's LayerAbove has
    /// </summary>
    public override OzP LayerAbove
    {
      get
      {
        if (TransportLayers.Count == 0)
        {
          return null;
        }

        // The stack's upper neighbour is really the top transport layer's upper neighbour.
        return TransportLayers[TransportLayers.Count - 1].LayerAbove;
      }
    }

    /// <summary>
    /// Assigns the layer above the topmost transport layer
    /// </summary>
    /// <param name="p"></param>
    internal override void SetLayerAbove(OzP p)
    {
      if (TransportLayers.Count == 0)
      {
        return;
      }

      // With no layers the call does nothing, so nothing above the stack is recorded.
      TransportLayers[TransportLayers.Count - 1].SetLayerAbove(p);
    }

    /// <summary>
    /// Adds a transport layer in the given protocol to the top of the stack.
    /// </summary>
    /// <param name="p">The OzProtocol to be added.</param>
    public override OzP AddLayerAbove(OzP p)
    {
      // Points the new layer's lower configuration at the stack's configuration, not at the top
      // layer's.
      p.Config.ConfigLayerBelow = Config;
      // Throws ArgumentOutOfRangeException when the stack is empty. Unlike Push, it does not add
      // the layer to TransportLayers or subscribe to it.
      TransportLayers[TransportLayers.Count - 1].AddLayerAbove(p);
      return p;
    }

    /// <summary>
    /// Returns the low level layer what is connected under the first transport layer
    /// </summary>
    public override OzP LayerBelow
    {
      get
      {
        if (TransportLayers.Count == 0)
        {
          // An empty stack keeps its own lower layer. Push picks it up when the first layer is
          // added.
          return base.LayerBelow;
        }
        else
        {
          return TransportLayers[0].LayerBelow;
        }

      }
    }

    /// <summary>
    /// Chnages or removes the low level protocol what will be used to send and receive data
    /// Set the LayerBelow property to null in case if this object is unused.
    /// </summary>
    /// <param name="p"></param>
    public override void SetLayerBelow(OzP p)
    {
      if (TransportLayers == null)
      {
        return;
      }

      if (TransportLayers.Count == 0)
      {
        base.SetLayerBelow(p);
        return;
      }
      else
      {
        if (TransportLayers[0].LayerBelow != null)
        {
          // The stack stops listening to the old lower layer before it is replaced.
          unsubscribeFromConnectionEvents(TransportLayers[0].LayerBelow);
        }
        TransportLayers[0].SetLayerBelow(p);
        if (p != null)
        {
          // Links back up so data from the new lower layer reaches the bottom transport layer.
          this.LayerBelow.SetLayerAbove(TransportLayers[0]);
        }
      }
    }

    /// <summary>
    /// Returns the first layer what is of the type T
    /// </summary>
    /// <typeparam name="T">The type of the protocol object</typeparam>
    /// <returns></returns>
    public T FindLayerByType<T>() where T : OzP
    {
      OzP p;
      FindLayerByType(typeof(T), out p);
      // The cast of null gives null, so a missing layer returns null instead of throwing.
      return (T)p;
    }

    /// <summary>
    /// Returns true or false: the specified transport layer is in the stack or not
    /// </summary>
    /// <param name="t"></param>
    /// <param name="p"></param>
    /// <returns></returns>
    public bool FindLayerByType(Type t, out OzP p)
    {
      p = null;

      if (TransportLayers == null)
      {
        return false;
      }

      foreach (OzP item in TransportLayers)
      {
        // Returns the first layer from the bottom whose type is t or derives from it.
        if (t.IsAssignableFrom(item.GetType()))
        {
          p = item;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Adds the specified protocol to the collection of transport layers.
    /// </summary>
    /// <param name="protocol"></param>
    public void Push(OzP protocol)
    {
      if (M.IsDefaultLogsource)
      {
        // A stack still on its default log source takes the source of the first layer pushed onto
        // it.
        M.LogSource = protocol.M.LogSource;
      }

      OzP under = null;

      if (TransportLayers.Count > 0)
      {
        under = TransportLayers[TransportLayers.Count - 1];
      }
      else if (this.LayerBelow != null)
      {
        under = LayerBelow;
      }

      if (under != null)
      {
        // Only the top layer is watched. The old top stops forwarding to the stack and sits under
        // the new layer.
        this.unsubscribeFromDataTransferEvents(under);
        this.unsubscribeFromConnectionEvents(under);
        // The new layer is linked above the old top, or above the stack's own lower layer when the
        // stack is empty.
        under.AddLayerAbove(protocol);
      }

      this.subscribeToDataTransferEvents(protocol);
      this.subscribeToConnectionEvents(protocol);

      protocol.Stack = this;

      // Appended last, so the new layer becomes LayerTop.
      TransportLayers.Add(protocol);

      CallOnTransportLayerAdded(protocol);
    }

    /// <summary>
    /// Returns the authorative description of the component
    /// <code lang="cs">
    /// protocol_stack.Description = "Description of your component"
    /// </code><code lang="py">
    /// protocol_stack.Description = "Description of your component"
    /// </code>
    /// </summary>
    public override string Description { get; set; }

    /// <summary>
    /// Pushes a transport layer what is created from its type onto the stack.
    /// </summary>
    /// <param name="ProtocolType"></param>
    /// <returns></returns>
    public OzP Push(Type ProtocolType)
    {
      OzP p = (OzP)Activator.CreateInstance(ProtocolType);
      p.ClientManager = this.ClientManager;
      // Assigned before Push so the new layer already logs to the stack's source when the added
      // event fires.
      p.LogSource = this.LogSource;
      Push(p);
      return p;
    }

    /// <summary>
    /// Pushes a transport layer what is created from its type and from its configuration.
    /// </summary>
    /// <param name="ProtocolType"></param>
    /// <param name="config"></param>
    /// <returns></returns>
    public OzP Push(Type ProtocolType, OzConf_P config)
    {
      OzP p = (OzP)Activator.CreateInstance(ProtocolType, config);
      // Set again after construction in case the protocol's constructor does not keep config.
      p.Config = config;
      p.ClientManager = this.ClientManager;
      p.LogSource = this.LogSource;
      Push(p);
      return p;
    }

    /// <summary>
    /// Returns the first transport layer whose type is assignable from the specified type.
    /// </summary>
    /// <param name="ProtocolType"></param>
    /// <returns></returns>
    public OzP Find(Type ProtocolType)
    {
      foreach (OzP p in TransportLayers)
      {
        // The check runs opposite to FindLayerByType: it matches layers whose type is ProtocolType
        // or a base of it.
        if (p.GetType().IsAssignableFrom(ProtocolType))
        {
          return p;
        }
      }

      return null;
    }

    /// <summary>
    /// Removes the specified protocol from the collection of the transport layers.
    /// </summary>
    /// <param name="protocol"></param>
    public void Remove(OzP protocol)
    {
      // The index is taken before removal so the code can tell whether the removed layer was the
      // top.
      int index = TransportLayers.IndexOf(protocol);

      if (!TransportLayers.Remove(protocol))
      {
        return;
      }

      // Events are rewired only when the top is removed. Removing a middle layer leaves the layers
      // around it unlinked from each other.
      if (index == TransportLayers.Count)
      {
        unsubscribeFromDataTransferEvents(protocol);
        unsubscribeFromConnectionEvents(protocol);

        if (TransportLayers.Count > 0)
        {
          OzP under_p = TransportLayers[TransportLayers.Count - 1];
          // The new top is cut loose from the removed layer and becomes the one the stack watches.
          under_p.RemoveAboveLayer();
          subscribeToDataTransferEvents(under_p);
          subscribeToConnectionEvents(under_p);
        }
      }

      CallOnTransportLayerRemoved(protocol);

      // Cleared after the removed event, so handlers still see the layer's Stack.
      protocol.Stack = null;
    }

    /// <summary>
    /// Does the protocol specific send operation when the SendData method is called in background thread.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="transferReferenceIDorErrorMessage"></param>
    /// <returns></returns>
    protected override OzProcResult PerformSendData(Object data, out string transferReferenceIDorErrorMessage)
    {
      if (LayerTop == null)
      {
        transferReferenceIDorErrorMessage = "The protocol stack does not contain any protocols.";
        return OzProcResult.Rejected;
      }

      // Sending goes into the top layer, which passes data down through the layers below it.
      return LayerTop.SendData(data, out transferReferenceIDorErrorMessage);
    }


    /// <summary>
    /// Returns whether the specified data is supported by the topmost layer what can send data to this stack.
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public override bool IsSupportedDataTypeFromAbove(object data)
    {
      if (TransportLayers.Count == 0)
      {
        return base.IsSupportedDataTypeFromAbove(data);
      }

      // Data from above enters at the top layer, so the top layer decides what is accepted.
      return TransportLayers[TransportLayers.Count - 1].IsSupportedDataTypeFromAbove(data);
    }

    /// <summary>
    /// Returns whether the specified data is supported by the botommost layer what can send data to this stack,
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public override bool IsSupportedDataTypeFromBelow(object data)
    {
      if (TransportLayers.Count == 0)
      {
        return base.IsSupportedDataTypeFromBelow(data);
      }

      // Data from below enters at the bottom layer, so the bottom layer decides what is accepted.
      return TransportLayers[0].IsSupportedDataTypeFromBelow(data);
    }



    /// <summary>
    /// Unsubscribes the events of the specified protocol layer.
    /// </summary>
    /// <param name="layer">The layer to subscribe</param>
    public virtual void unsubscribeFromDataTransferEvents(OzP layer)
    {
      if (layer == null)
      {
        return;
      }
      layer.OnDataReceived -= this.LayerBelow_onDataReceived;

      layer.OnSubmittingData -= this.layerBelow_onSubmittingData;
      layer.OnSubmitSuccessful -= this.layerBelow_onSubmitSuccessful;
      layer.OnSubmitFailed -= this.layerBelow_onSubmitFailed;

      layer.OnDeliverySuccessful -= this.LayerBelow_onDeliverySuccessful;
      layer.OnDeliveryFailed -= this.layerBelow_onDeliveryFailed;
    }

    /// <summary>
    /// subscribeToProtocolLayerEvents
    /// </summary>
    /// <param name="layer">The layer to subscribe</param>
    public virtual void subscribeToDataTransferEvents(OzP layer)
    {
      layer.OnDataReceived += this.LayerBelow_onDataReceived;

      layer.OnSubmittingData += this.layerBelow_onSubmittingData;
      layer.OnSubmitSuccessful += this.layerBelow_onSubmitSuccessful;
      layer.OnSubmitFailed += this.layerBelow_onSubmitFailed;

      layer.OnDeliverySuccessful += this.LayerBelow_onDeliverySuccessful;
      layer.OnDeliveryFailed += this.layerBelow_onDeliveryFailed;
    }

    /// <summary>
    /// Forward event
    /// </summary>
    private void layerBelow_onDeliveryFailed(object sender, OzPDUTransferEventArgs e)
    {
      CallOnDeliveryFailed(e.PDU, e.TransferMessage);
    }

    /// <summary>
    /// Forward event
    /// </summary>
    private void layerBelow_onSubmitFailed(object sender, OzPDUTransferEventArgs e)
    {
      CallOnSubmitFailed(e.PDU, e.TransferMessage);
    }

    /// <summary>
    /// Forward event
    /// </summary>
    private void layerBelow_onSubmitSuccessful(object sender, OzPDUTransferEventArgs e)
    {
      // The transfer reference is forwarded with the success.
      CallOnSubmitSuccessful(e.PDU, e.TransferReferenceID);
    }

    /// <summary>
    /// Forward event
    /// </summary>
    private void layerBelow_onSubmittingData(object sender, OzPDUTransferEventArgs e)
    {
      CallOnSubmittingData(e.PDU);
    }


    /// <summary>
    /// Forward event
    /// </summary>
    private void LayerBelow_onDeliverySuccessful(object sender, OzPDUTransferEventArgs e)
    {
      CallOnDeliverySuccessful(e.PDU);
    }


    /// <summary>
    /// Forward event
    /// </summary>
    private void LayerBelow_onDataReceived(object sender, OzPDUTransferEventArgs e)
    {
      // Received data goes to the stack's receive path and not to the other delivery callbacks.
      PerformDataReceivedOnThread(e.PDU);
    }

    /// <summary>
    /// Constructs a new protocol stack instance with the default name
    /// </summary>
    public OzProtocolStack()
      : this("OzProtocolStack")
    {
    }

    /// <summary>
    /// Constructs a new protocol stack instance
    /// </summary>
    /// <param name="name">The default name</param>
    public OzProtocolStack(string name)
      : base(name)
    {
      var config = new OzConf_P("Protocol stack");
      Config = config;
      ClientManager = new OzClientManager();
      // Marks the manager as owned, so replacing it or disposing the stack also disposes it.
      privateClientManager = true;
    }
    /// <summary>
    /// Constructs a new protocol stack instance
    /// </summary>
    /// <param name="conf">The connection configuration associated with the object</param>
    public OzProtocolStack(OzConf_P conf)
      : base(conf, "OzProtocolStack")
    {
      ClientManager = new OzClientManager();
      privateClientManager = true;
    }
    /// <summary>
    /// Constructs a new protocol stack instance
    /// </summary>
    /// <param name="clientManager">The client manager which is used for listening for TCP/IP and UDP connections</param>
    /// <param name="conf">The connection configuration associated with the object</param>
    public OzProtocolStack(OzClientManager clientManager, OzConf_P conf)
      : base(conf, "OzProtocolStack")
    {
      ClientManager = clientManager;
      // A manager passed in by the caller belongs to the caller and is never disposed here.
      privateClientManager = false;
    }

    /// <summary>
    /// Performs OzProtocol logic after the object is created new or loaded from byte array
    /// </summary>    
    protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
    {
      base.PerformInitLoadedOrCreated(createAction);

      // The stack runs without its own thread and works through calls into its layers.
      UseThread = false;

      // Any layers added before initialization are dropped here.
      TransportLayers = new List<OzP>();
      Description = OzA_NiceTypeName.GetName(this);

      PerformInitLoadedOrCreated2(createAction);
    }

    protected virtual void PerformInitLoadedOrCreated2(OzCreateAction createAction)
    {
    }

    /// <summary>
    /// Disposes the objects
    /// </summary>
    protected override void DisposeWithoutLock()
    {
      foreach (var protocol in TransportLayers)
      {
        // Each layer is disposed on its own, so a failing layer does not stop the others from
        // being disposed.
        try
        {
          this.unsubscribeFromConnectionEvents(protocol);
          this.unsubscribeFromDataTransferEvents(protocol);
          protocol.Dispose();
        }
        catch
        {
        }
      }

      if (LayerBelow != null)
      {
        try
        {
          this.unsubscribeFromConnectionEvents(LayerBelow);
          this.unsubscribeFromDataTransferEvents(LayerBelow);
          // Detaches the stack from the layer below it so that layer no longer points up into a
          // disposed stack.
          LayerBelow.RemoveAboveLayer();
        }
        catch
        {
        }
      }

      TransportLayers.Clear();

      // Only a manager this stack owns is disposed. Setting ClientManager to null afterwards then
      // finds nothing owned to dispose again.
      if (privateClientManager)
      {
        ClientManager.Dispose();
      }
      ClientManager = null;

      base.DisposeWithoutLock();
    }
  }
}
