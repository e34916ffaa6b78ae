/*
 * Runs the Arduino line protocol over a port and owns the OzDeviceManager that holds the devices
 * on it. Incoming PDUs go through ForwardReceivedDataToDeviceHandler: a welcome line creates a
 * device, linksetup clears the command queue, a line ending in _resp completes the command under
 * send, and lines are routed to the matching device by their id parameter. Sending follows a
 * one-at-a-time queue guarded by SendLock: a command stays under send until its reply arrives or
 * sending fails, after which the lock is released and processNextCommand moves on.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{

  public class OzProtocolWithQ_Arduino : OzProtocolWithQ
  {
    #region Members
    /// <summary>
    /// Created in every constructor, with this protocol passed in.
    /// </summary>
    public OzDeviceManager DeviceManager;
    public bool SynchronizedTransmit = true;
    #endregion

    #region Constructor
    public OzProtocolWithQ_Arduino()
    {
      InitArduino();
    }

    public OzProtocolWithQ_Arduino( OzConf_P conf )
    {
      Config = conf;
      InitArduino();
    }

    void InitArduino()
    {
      DeviceManager = new OzDeviceManager( this );
    }
    #endregion

    #region Local methods
    OzC_DeviceSerial SetupDevice( OzPDULineProtocol pdu )
    {
      string deviceType = parseDeviceType(pdu);
      string id = parseDeviceID(pdu);
      string name = parseDeviceName(pdu);

      // Type and id are both mandatory; if either is missing, the result is null and no device is
      // created. Name may be null.
      if( deviceType == null || id == null )
        return null;

      OzC_DeviceSerial handler = DeviceManager.CreateDevice( deviceType, id, name );

      if( handler != null )
        OzLogger.Log( M.LogSource, LogLevel.Debug, string.Format( "Identified device '{0}' with id '{1}' on port '{2}'", handler.EntityDescription.NiceTypeName, handler.Address, LayerBelowToTheBottom.Name ) );

      return handler;
    }

    string parseDeviceType( OzPDULineProtocol pdu )
    {
      string deviceType = "";

      //mandatory parameters
      if( pdu.Parameters.ContainsKey( "type" ) )
        deviceType = pdu.Parameters[ "type" ];
      else
      {
        OzLogger.Log( M.LogSource, LogLevel.Error, "Mandatory parameter 'type' is missing in welcome line. Device handler is not created." );
        return null;
      }

      return deviceType;
    }

    string parseDeviceVersion( OzPDULineProtocol pdu )
    {
      // "1.0.0" is returned when the welcome line has no version parameter.
      string deviceVersion = "1.0.0";

      if( pdu.Parameters.ContainsKey( "version" ) )
        deviceVersion = pdu.Parameters[ "version" ];

      return deviceVersion;
    }

    string parseDeviceID( OzPDULineProtocol pdu )
    {
      string id = "000000";

      //mandatory parameters
      if( pdu.Parameters.ContainsKey( "id" ) )
        id = pdu.Parameters[ "id" ];
      else
      {
        OzLogger.Log( M.LogSource, LogLevel.Error, "Mandatory parameter 'id' is missing in welcome line. Device handler is not created." );
        return null;
      }

      return id;
    }

    string parseDeviceName( OzPDULineProtocol pdu )
    {
      if( !pdu.Parameters.ContainsKey( "name" ) )
        return null;

      return pdu.Parameters[ "name" ];
    }

    bool ForwardReceivedDataToDeviceHandler( OzPDULineProtocol pdu )
    {
      // A welcome line both creates the device and is handed to it, so OnWelcome can read its
      // parameters and connect it.
      if( pdu.Command.Equals( "welcome" ) )
      {
        OzC_DeviceSerial device = SetupDevice( pdu );
        if ( device == null )
        {
          OzLogger.Log( M.LogSource, LogLevel.Error, "Could not create device from this PDU. '" + pdu.ToString() + "'" );
          return false;
        }

        return device.HandleDataReceived( pdu );
      }

      if(pdu.Command.Equals("linksetup"))
      {
        // A linksetup line drops everything still queued. It returns false, which the caller logs
        // as invalid.
        ClearCommandQ();
        return false;
      }
      
      // A reply acknowledges the command under send, reports success, frees the send lock and
      // starts the next command. It then falls through, so the reply is also routed to its device
      // by id.
      if (pdu.Command.EndsWith("_resp"))
      {
        var task = commandUnderSend as OzPDULineProtocol;
        sendAcknowledged(task);

        if (commandUnderSend != null)
          CallOnSubmitSuccessful(commandUnderSend, commandUnderSend.ID);

        ReleaseSendLock();
        processNextCommand();
      }

      if( !pdu.Parameters.ContainsKey( "id" ) )
      {
        OzLogger.Log( M.LogSource, LogLevel.Error, "Invalid PDU no 'id' parameter was present in this message. '" + pdu.ToString() + "'" );
        return false;
      }

      string id = pdu.Parameters[ "id" ];

      OzC_DeviceSerial device2 = DeviceManager.FindDeviceByID( id ) as OzC_DeviceSerial;

      if( device2 == null )
      {
        OzLogger.Log( M.LogSource, LogLevel.Error, "A device with ID '" + id + "' was not found on port. '" + LayerBelowToTheBottom.Name + "'" );
        return false;
      }

      return device2.HandleDataReceived(pdu);
    }

    /// <summary>
    /// Allows 60000 ms, that is 60 seconds, for a send.
    /// </summary>
    protected override int sendTimeOutInMillisec()
    {
      return 60000;
    }


    protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow( ref object data )
    {
      // Each received PDU is consumed here; failures are only logged, and the result always tells
      // the layer below to do nothing further.
      if( !ForwardReceivedDataToDeviceHandler( data as OzPDULineProtocol ) )
        OzLogger.Log( M.LogSource, LogLevel.Error, "The PDU is not valid!" );

      return PDUReceivedResultType.DoNothing;
    }

    OzC_DeviceSerial findDeviceFromPDU(OzPDULineProtocol pdu)
    {
      if (pdu == null)
        return null;

      if (!pdu.Parameters.ContainsKey("id"))
        return null;

      string id = pdu.Parameters["id"];

      OzC_DeviceSerial device = DeviceManager.FindDeviceByID(id) as OzC_DeviceSerial;

      if (device == null)
      {
        OzLogger.Log(M.LogSource, LogLevel.Error, "A device with ID '" + id + "' was not found on port. '" + LayerBelowToTheBottom.Name + "'");
        return null;
      }

      return device;
    }
    #endregion

    #region Override methods

    protected override OzConnectionState PerformConnect()
    {
      // The send lock is freed before connecting, so a command left under send from an earlier
      // connection does not hold up the queue.
      ReleaseSendLock();
      return base.PerformConnect();
    }
    protected override void PerformDisconnect()
    {
      // Devices are disconnected before the port itself.
      DeviceManager.Disconnect();

      base.PerformDisconnect();
    }

    public void PDUToSendFromDeviceHandler( object sender, DatalinePDUTransferEventArgs e )
    {
      // The sender must be an OzC_DeviceSerial; any other sender throws InvalidCastException.
      OzC_DeviceSerial handler = (OzC_DeviceSerial)sender;

      if( !e.PDU.Parameters.ContainsKey( "id" ) )
        e.PDU.Parameters.Add( "id", handler.Address );

      SendData( e.PDU );
    }

    protected override void sendSuccess()
    {
      timeOut.Stop();
      var needToProcessNext = false;

      lock (SendLock)
      {
        var command = commandUnderSend as OzPDULineProtocol;
        // Only a command whose own name contains _resp is finished once written. Any other command
        // stays under send until a reply ending in _resp arrives or sending fails.
        if (command.Command.Contains("_resp"))
        {
          CallOnSubmitSuccessful(commandUnderSend, commandUnderSend.ID);
          ReleaseSendLock();
          needToProcessNext = true;
        }
      }

      // processNextCommand runs outside the lock.
      if (needToProcessNext)
        processNextCommand();
    }

    protected void sendAcknowledged(OzPDULineProtocol data)
    {
      var device = findDeviceFromPDU(data);

      if (device != null)
        device.HandleSubmitSuccess(data); 
    }

    protected override void sendFailed(string reason)
    {
      timeOut.Stop();

      lock (SendLock)
      {
        var command = commandUnderSend as OzPDULineProtocol;
        // Failures of ordinary commands are reported to the device and raised as submit failed.
        // For both kinds, the lock is released and the next command is started.
        if (!command.Command.Contains("_resp"))
        {
          var device = findDeviceFromPDU(command);

          if (device != null)
            device.HandleSubmitFailed(command, reason);
          CallOnSubmitFailed(commandUnderSend, reason);
        }
        ReleaseSendLock();
      }

      processNextCommand();
    }

    #endregion

    #region Properties
    public static bool IsArduinoProtocol( List<OzManagedItem> inputPDUs, string inputAsString )
    {
      // A port is taken for Arduino when its input text contains c=linksetup.
      return inputAsString.Contains( "c=linksetup" );
    }

    public override string Name
    {
      get
      {
        return "Arduino";
      }
    }

    public override string ToString()
    {
      return "Port Protocol Arduino";
    }
    #endregion
  }
}
