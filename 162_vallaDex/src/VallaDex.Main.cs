using System;
using System.Net;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using System.Collections;
using System.Linq;
using System.Threading;

using CyneTra;
using ozConnectionAPI;

namespace vallaDex
{
	/// <summary>
	/// Wrapper to be able to pass event arguments of generic type T
	/// </summary>
	public class GenericEventArgs<T> : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GenericEventArgs{T}"/> class
		/// </summary>
		public GenericEventArgs()
		{
		}

		/// <summary>
		/// Gets or sets the value of type T of the Event
		/// </summary>
		public T Value { get; set; }
	}

	/// <summary>
	/// USSD Driver Implementation Class
	/// </summary>
	public class Main : OzConnectionEventsImpl
	{
		/// <summary>
		/// USSD interface version (For class of services operation).
		/// This field is used to identify SMSS which version to use in the communication.
		/// SMSS validates/recognize the value of this field against the defined list of ozConnect supported interface version then SMSS get Class Of Service Number to use.
		/// Note: - Key/Value specified in Bind() shall be processed in corresponding predefine Class of Services at SMSS.
		/// </summary>
		private const byte _interfaceVersion	= 0x10; //16 (we will always use 16 as the interface version to support User Password)
		
		/// <summary>
		/// Error Reporting Instance
		/// </summary>
		private OzError _error;
		
		/// <summary>
		/// Configuration Form
		/// </summary>
		private VallaDex_ConfigForm _form;
		
		/// <summary>
		/// USSD connection
		/// </summary>
		private Connection.UssdClientConnection _connection;

		/// <summary>
		/// Each entry must match an enum member name exactly, because OnConfigure passes the
		/// validated string to Enum.Parse.
		/// </summary>
		private readonly ArrayList _codeSchemeArrayList = new ArrayList { "SevenDigit", "SixteenDigit", "EightDigit" };
		private readonly ArrayList _ussdVersionArrayList = new ArrayList { "PHASE1", "PHASE2", "PHASE2PLUS" };
		private readonly ArrayList _operationTypeArrayList = new ArrayList { "Request", "Notify", "Response", "Release" };
		
		/// <summary>
		/// USSD services version. Valid values are the values of the UssdVersion enumeration
		/// </summary>
		private Protocol.Components.UssdVersion _ussdVersion;

		/// <summary>
		/// Operation type
		/// </summary>
		private Protocol.Components.UssdOpType _ussdOpType;

		/// <summary>
		/// USSD code scheme
		/// </summary>
		private Protocol.Components.CodeScheme _codeScheme;
		
		/// <summary>
		/// Handshake Timer. Defines how often USSD handshake proceedures are repeated
		/// </summary>
		private System.Timers.Timer _handshakeTimer;
		
		/// <summary>
		/// Values identifying whether to send or not send USSD HandShake and Unbind PDUs
		/// </summary>
		private bool _sendHandshake, _sendUnBind;

		/// <summary>
		/// Values identifying whether or not successful USSD connection handshake protocol operations 
		/// and connection bind operation occured
		/// </summary>
		private bool _handShaken, _bound;

		/// <summary>
		/// Used to tag our sent requests so that we can know when we recieve response after sending the requests
		/// </summary>
		private uint _senderCb;

		/// <summary>
		/// Used to tag the recieved USSD responses so that we may send back based on the recieved responses.
		/// Set by the DataRecieved Method of this class
		/// </summary>
		private uint _receiverCb;

		/// <summary>
		/// Time interval between USSD Hand Shake protocol components in seconds
		/// </summary>
		private int _handshakeInterval;
		
		/// <summary>
		/// USSD Port for us to connect to
		/// </summary>
		private int _port;
		
		/// <summary>
		/// USSD User Name
		/// </summary>
		private string _userName;

		/// <summary>
		/// USSD Password
		/// </summary>
		private string _password;

		/// <summary>
		/// USSD Host to connect to
		/// </summary>
		private string _host;

		/// <summary>
		/// USSD Service Code
		/// </summary>
		private string _serviceCode;
		
		/// <summary>
		/// Used to hold the lock objece when handling PDUs to avoid concurrency problems
		/// </summary>
		private object _lockObj;

		/// <summary>
		/// Received bytes of a PDU whose rest has not arrived yet
		/// </summary>
		private byte[] _received = new byte[0];

		/// <summary>
		/// Initializing the USSD Driver here. This is called by the SMS server on Initialization
		/// </summary>
		public override void OnInit()
		{
			Description.ServiceProviderConnectionName	= @"USSD Service Provider Connection";
			Description.ServiceProviderConnectionDescription = @"The USSD Service Provider connection allows you to connect directly to your mobile service provider to send and receive USSD requests through TCP/IP.";
			Description.ServiceProviderProtocol			= @"USSD";
			Description.Page								= @"IP SMS connections (SMS)";
			Description.LicenceName						= @"USSD";
			Description.Order							= 20;
			if (SmsServer != null) {
				_error = new OzError(SmsServer.Logwriter);
				
				_handshakeTimer = new System.Timers.Timer();
				// Each tick sends a handshake. If the previous handshake was never answered,
				// SendProtocolPdu treats this as a dead link and disconnects.
				_handshakeTimer.Elapsed += delegate { SendProtocolPdu(Protocol.Components.CommandId.UssdShake); };
				_handshakeTimer.Enabled = false;
				// This default of 30 seconds applies until OnConfigure sets the interval from the
				// settings.
				_handshakeTimer.Interval = 30000;
				_handshakeTimer.Start();
				
				_lockObj = new object();
				
				// Starts as true so the first timer tick is not counted as a missed handshake
				// response.
				_handShaken = true;
				_bound = false;
				_senderCb = Protocol.Helpers.Encoder.NotUsed;
				_receiverCb = Protocol.Helpers.Encoder.NotUsed;
			}
		}

		/// <summary>
		/// Returns the types Configuration Form Instance through for display of the form's UserControl on the UI when the
		/// USSD Driver is selected in the Driver List on the Driver Configuration Form. 
		/// This Form contained all the USSD Driver Configuration Parameters
		/// </summary>
		public override Form OnGetConfigformControl()
		{
			return _form ?? (_form = new VallaDex_ConfigForm());
		}

		/// <summary>
		/// Returns a form to be shown in the sitemanager to allow for configuration
		/// of the driver
		/// </summary>
		/// <returns>name of the Form Control Instance (VallaDex_ConfigForm)</returns>
		public override string OnGetConfigFormControlName()
		{
			return "VallaDex_ConfigForm";
		}

		/// <summary>
		/// Try and Get Applicable values from the saved Driver Info on the open driver info at hand
		/// </summary>
		/// <param name="settings">Hashtable to contain config Paramaters (sent from the driver's Form)</param>
		/// <param name="error">String Builder to hold the Value errors encountered (if anu)</param>
		public override void OnConfigure(ozHashtable settings, StringBuilder error)
		{
			// The timer is stopped while settings change, so no handshake fires with half-updated
			// values. It is only re-enabled at the end of this method.
			_handshakeTimer.Enabled = false;
			var param = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tUserName", settings, "", error);
			_userName = param.GetStringParamValue;

			param = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tServiceCode", settings, "", error);
			_serviceCode = param.GetStringParamValue;
			
			param = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "PasswordCredential", settings, "", error);
			_password = param.GetStringParamValue;
			// A stored password carries the "_ENC_" prefix. Substring(5) strips exactly those five
			// characters before decrypting.
			if (_password.StartsWith("_ENC_")) {
				_password = OzCypher.Decrypt(_password.Substring(5), true);
			}

			// The plain password is written back to the settings in encrypted, prefixed form, so
			// the saved configuration never keeps it in clear text. An empty password is left as
			// it is.
			if (settings.ContainsKey("PASSWORDCREDENTIAL") && _password.Length > 0)
			{
				settings["PASSWORDCREDENTIAL"] = "_ENC_" + OzCypher.Encrypt(_password, true);
				param.ParamValue = settings["PASSWORDCREDENTIAL"];
			}

			param = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tHost", settings, "127.0.0.1", error);
			_host = param.GetStringParamValue;

			param = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tPort", settings, "4400", error);
			_port = param.GetInt32ParamValue;

			param = OzValueValidator.CheckValueOnOffOn(SmsServer.Logwriter, "tSendUssdHandshake", settings, error);
			_sendHandshake = param.GetBoolParamValue;

			param = OzValueValidator.CheckValueOnOffOn(SmsServer.Logwriter, "tSendUssdUnbind", settings, error);
			_sendUnBind = param.GetBoolParamValue;

			param = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tSendUssdHandshakeInterval", settings, "30", error);
			_handshakeInterval = param.GetInt32ParamValue;

			param = OzValueValidator.CheckValue(SmsServer.Logwriter, "tUssdVersion", settings, _ussdVersionArrayList, Protocol.Components.UssdVersion.PHASE1, true, false, false, OzValueValidator.ValueCheckGeneral, false, error);
			_ussdVersion = (Protocol.Components.UssdVersion) Enum.Parse(typeof (Protocol.Components.UssdVersion), param.GetStringParamValue);

			param = OzValueValidator.CheckValue(SmsServer.Logwriter, "tCodeScheme", settings, _codeSchemeArrayList, Protocol.Components.CodeScheme.SevenDigit, true, false, false, OzValueValidator.ValueCheckGeneral, false, error);
			_codeScheme = (Protocol.Components.CodeScheme) Enum.Parse(typeof (Protocol.Components.CodeScheme), param.GetStringParamValue);

			param = OzValueValidator.CheckValue(SmsServer.Logwriter, "tOperationType", settings, _operationTypeArrayList, Protocol.Components.UssdOpType.Request, true, false, false, OzValueValidator.ValueCheckGeneral, false, error);
			_ussdOpType = (Protocol.Components.UssdOpType)Enum.Parse(typeof(Protocol.Components.UssdOpType), param.GetStringParamValue);

			// The interval is configured in seconds and the timer takes milliseconds: 30 becomes
			// 30000. If the value is zero or negative, the timer stays disabled from the top of
			// this method.
			if (_handshakeInterval > 0) {
				_handshakeTimer.Enabled = _sendHandshake;
				_handshakeTimer.Interval = _handshakeInterval * 1000;
			}
		}

		/// <summary>
		/// Establishing USSD Client Connection and Binding of the connection
		/// </summary>
		/// <returns>If connect successfull</returns>
		public override int OnConnect()
		{
			// An already open connection counts as success, and no second bind is sent.
			if (_connection != null && _connection.Connected) {
				return 1;
			}
			// Without a host, port, user name and password there is nothing to log in with, so the
			// connect attempt fails with 0.
			if (string.IsNullOrEmpty(_host) || _port == 0 || string.IsNullOrEmpty(_userName) || string.IsNullOrEmpty(_password)) {
				// NOTE: OnConnect() doesn't support returning an error text
				return 0;
			}
			try {
				_connection = new Connection.UssdClientConnection(IPAddress.Parse(_host), _port);
				_received = new byte[0];
				_connection.DataReceived += OnDataReceived;
				_connection.ConnectionEstablished += OnConnectionEstablished;
				_connection.ConnectionTerminated += OnConnectionTerminated;
				var result = _connection.Connect();
				if (result) {
					// The login is sent as soon as the socket connects. _bound only becomes true
					// later, when OnDataReceived gets a valid bind response.
					SendProtocolPdu(Protocol.Components.CommandId.UssdBind);
				}
				return result ? 1 : 0;
			} catch (Exception ex) {
				_error.Report(5706, "MSG", ex.Message);
				// NOTE: OnConnect() doesn't support returning an error text
				return 0;
			}
		}

		/// <summary>
		/// Disconnection of the USSD connection. This may be called from the host SMS server or from within the driver
		/// If the Bind Operation Successfull and the Unbind Operation was specified
		/// An Unbind PDU operation is sent to terminate the connection after disconnection has been called
		/// </summary>
		public override void OnDisconnect()
		{
			// When bound and unbind is enabled, only the unbind request is sent here. The socket
			// stays open until the unbind response arrives. That handler clears _bound and calls
			// this method again, and the second call reaches the teardown below.
			if (_connection == null) return;
			lock (_lockObj) {
				if (_bound && _sendUnBind && _connection.Connected) {
					SendProtocolPdu(Protocol.Components.CommandId.UssdUnBind);
					return;
				}
			}

			// Handlers are detached before Disconnect, so a termination event raised by the close
			// cannot call back into this method.
			_connection.DataReceived -= OnDataReceived;
			_connection.ConnectionEstablished -= OnConnectionEstablished;
			_connection.ConnectionTerminated -= OnConnectionTerminated;
			_connection.Disconnect();
			_connection = null;
			lock (_lockObj) {
				// Resetting to true lets the first handshake on the next connection go out without
				// being seen as a missed response.
				_handShaken = true;
				_bound = false;
			}
			SmsServer.RequestDisconnection(); //we request that the sms server disconnects.
		}

		/// <summary>
		/// Implementation of the Submit Functionality of this driver. This defines and how the ozConnect SMS Server sends SMS 
		/// through this driver
		/// </summary>
		/// <param name="sms">ozConnect SMS Instance in which the driver will send</param>
		/// <param name="errorCode">Integer Error Code in return from connection submission</param>
		/// <param name="errorMessage">String Error Message in return from connection submission</param>
		/// <returns>If submit successful</returns>
		public override int OnSubmit(OzConnectionSMS sms, ref int errorCode, ref string errorMessage)
		{
			lock (_lockObj) {
				string errorDescription;
				// A reply whose Userstr contains "END" in any letter case closes the subscriber
				// session. Any other reply continues it.
				if (!SendCommunicationPdu(sms, out errorDescription, sms.Userstr.ToUpperInvariant().Contains("END") ? Protocol.Components.CommandId.UssdEnd : Protocol.Components.CommandId.UssdContinue)) 
				{
					errorMessage = _error.Report(5707, "MSG", errorDescription);
					errorCode = 5707;
					// This method returns 1 on failure and 0 on success, which is the opposite
					// sense to OnConnect.
					return 1;
				}
				// A successful send is also reported, with the receiver and the text separated by
				// a semicolon.
				errorMessage = _error.Report(5725, "MSG", string.Format("{0};{1}", sms.Receiver, sms.MessageData));
				errorCode = 5725;
				return 0;
			}
		}
		
		private void OnConnectionTerminated(object sender, GenericEventArgs<string> eventArgs)
		{
			_error.Report(5722, "MSG", eventArgs.Value);

			// The link is gone, so no unbind is sent: OnDisconnect tears it down at once.
			lock (_lockObj) {
				_bound = false;
			}
			OnDisconnect();
		}

		/// <summary>
		/// Event Handler for the Client connection establishment
		/// </summary>
		private void OnConnectionEstablished(object sender, GenericEventArgs<string> eventArgs)
		{
			_error.Report(5721, "MSG", eventArgs.Value);
		}

		/// <summary>
		/// Event Handler called when data is recieved from the server.
		/// The recieved PDU byte stream is decoded into a PDU here.
		/// 
		/// Based on the decoded PDU Responses we act, based on this, for instance on the responses we may require to send a message back
		/// </summary>
		/// <param name="sender">Object reference of the sender</param>
		/// <param name="eventArgs">PDU byte[] sent from the server and requiring to be decoded and interpreted</param>
		private void OnDataReceived(object sender, GenericEventArgs<byte[]> eventArgs)
		{
			// A null or empty payload is reported and dropped, and nothing is decoded.
			if (eventArgs == null || eventArgs.Value == null || eventArgs.Value.Length == 0)
			{
				_error.Report(5702);
				return;
			}
			// A received chunk of the stream may hold several PDUs, or a part of one: each whole
			// PDU (CommandLength bytes) is handled on its own, a part waits for the next chunk.
			_received = _received.Concat(eventArgs.Value).ToArray();
			int length;
			while (_received.Length >= 20 && _received.Length >= (length = Math.Max(20, (int)BitConverter.ToUInt32(_received, 0)))) {
				var data = _received.Take(length).ToArray();
				_received = _received.Skip(length).ToArray();
				OnPduReceived(data);
			}
		}

		/// <summary>
		/// Handles one whole PDU received from the server
		/// </summary>
		private void OnPduReceived(byte[] data)
		{
			if (SmsServer.CanLogComm) {
				SmsServer.Logwriter.Log("->", SerializePdu(data));
			}

			//Decoding the recieved PDU Byte Stream to a formal Protocol.UssdPdu instance
			//This is then interpretted and based on the response type we take actions
			try
			{
				var pdu = Protocol.UssdPdu.Decode(data);
				// A payload that decodes to nothing is ignored without a report.
				if (pdu == null) return;

				if (pdu is Protocol.UssdShakeResp) {
					lock (_lockObj) {
						// This marks the outstanding handshake as answered, so the next timer tick
						// may send another one.
						_handShaken = true;
					}
					return;
				} 
				
				if (pdu is Protocol.UssdBindResp) {
					var p = (Protocol.UssdBindResp)pdu;
					// The login counts as accepted only when the response carries an account name
					// and a null command status. Anything else ends the connection.
					if (!string.IsNullOrEmpty(p.AccountName) && (p.Header.CommandStatus == Protocol.Helpers.Decoder.Null)) {
						lock (_lockObj) {
							_bound = true;
						}
						_error.Report(5723);
					} else {
						_error.Report(5703);
						OnDisconnect(); //we disconnect if the bind response is invalid
					}
					return;
				}
				
				if (pdu is Protocol.UssdUnBindResp) {
					lock (_lockObj) {
						_bound = false;
					}
					_error.Report(5724);
					// _bound is already false at this point, so OnDisconnect skips the unbind
					// branch and performs the real teardown.
					OnDisconnect(); //Actually disconnect when the unbind response is recieved
					return;
				}

				if (pdu is Protocol.UssdBegin) {
					var p = (Protocol.UssdBegin)pdu;

					OzConnectionSMS sms = new OzConnectionSMS {
						MessageData = p.UssdString,
						Sender = p.MsIsdn
					};
					lock (_lockObj) {
						// The peer's tag is kept so that the next Continue or End reply sent by
						// SendCommunicationPdu echoes it back to the same session.
						_receiverCb = p.Header.ReceiverCb; //set out own reciever cb for further requests depending on this response
					}
					SmsServer.MessageReceived(sms); //Actually process the MO happens on this line
					return;
				}

				if (pdu is Protocol.UssdContinue) {
					var p = (Protocol.UssdContinue)pdu;

					OzConnectionSMS sms = new OzConnectionSMS {
						MessageData = p.UssdString,
						Sender = p.MsIsdn
					};
					lock (_lockObj) {
						_receiverCb = p.Header.ReceiverCb; //set out own reciever cb for further requests depending on this response
					}
					SmsServer.MessageReceived(sms); //Actually process the MO happens on this line
					return;
				}

				// Charge indication responses are accepted silently. Any other PDU type falls
				// through to the error report below.
				if (!(pdu is Protocol.UssdChargeIndResp)) {
					throw new Exception("Invalid PDU type or unrecognized response");
				}
			}
			catch (Exception ex)
			{
				_error.Report(5704, "MSG", ex.Message);
			}
		}

		/// <summary>
		/// Send the Communication USSD Begin/Continue/End PDU response to the USSD Service Client Server/Service Provider
		/// </summary>
		/// <param name="sms">SMS to be delivered and therefore to be sent within our PDU</param>
		/// <param name="errorMessage">Error to be returned by the mathod as an out paraameter IN Case any error(s) are encountered</param>
		/// <param name="commandId">USSD command ID denoting the type of PDU to be sent</param>
		/// <returns>If operation success or fail</returns>
		private bool SendCommunicationPdu(OzConnectionSMS sms, out string errorMessage, Protocol.Components.CommandId commandId = Protocol.Components.CommandId.UssdContinue)
		{
			if (_connection == null || !_connection.Connected)
			{
				errorMessage = "Not connected to the server.";
				return false;
			}

			Protocol.UssdPdu pdu = null;

			// A new session tag is drawn when no session is open, or when a Begin is requested
			// explicitly. Four random bytes become the 32-bit _senderCb that later Continue and
			// End PDUs reuse.
			if (_senderCb == Protocol.Helpers.Encoder.NotUsed || commandId == Protocol.Components.CommandId.UssdBegin)
            {
                var senderCbBytes = new byte[4];
                var random		  = new Random();
                random.NextBytes(senderCbBytes);
                lock (_lockObj) {
                    _senderCb = BitConverter.ToUInt32(senderCbBytes,0);
                }

                pdu = new Protocol.UssdBegin(new Protocol.Components.UssdHeader(Protocol.Components.CommandId.UssdBegin, Protocol.Helpers.Encoder.Null, _senderCb, _receiverCb))
                {
                    CodeScheme = _codeScheme,
                    MsIsdn = sms.Receiver,
                    UssdOpType = _ussdOpType,
                    UssdVersion = _ussdVersion,
                    ServiceCode = _serviceCode,
                    UssdString = sms.MessageData
                };
            }
            else if(commandId == Protocol.Components.CommandId.UssdEnd)
            {
                pdu = new Protocol.UssdEnd(new Protocol.Components.UssdHeader(Protocol.Components.CommandId.UssdEnd, Protocol.Helpers.Encoder.Null, _senderCb, _receiverCb))
                                             {
                                                 CodeScheme  = _codeScheme,
                                                 MsIsdn      = sms.Receiver,
                                                 UssdOpType  = _ussdOpType,
                                                 UssdVersion = _ussdVersion,
                                                 ServiceCode = _serviceCode,
                                                 UssdString = sms.MessageData
                                             };

                // Clearing the tag after End makes the next outgoing message start a new session
                // with a Begin.
                lock (_lockObj) {
                    _senderCb = Protocol.Helpers.Encoder.NotUsed;
                }
            }
            else if(commandId 	== Protocol.Components.CommandId.UssdContinue)
			{
				// If commandId is none of Begin, Continue or End, pdu stays null when it reaches
				// Encode.
				pdu = new Protocol.UssdContinue(new Protocol.Components.UssdHeader(Protocol.Components.CommandId.UssdContinue, Protocol.Helpers.Encoder.Null, _senderCb, _receiverCb))
                {
                    CodeScheme = _codeScheme,
                    MsIsdn = sms.Receiver,
                    UssdOpType = _ussdOpType,
                    UssdVersion = _ussdVersion,
                    ServiceCode = _serviceCode,
                    UssdString = sms.MessageData
                };
            }

            var byteArray= Protocol.UssdPdu.Encode(pdu);
			if (SmsServer.CanLogComm) {
				SmsServer.Logwriter.Log("<-", SerializePdu(byteArray));
			}
			// Send reports whether the bytes were written. A false result is turned into the error
			// text for the caller.
			if(!_connection.Send(byteArray)) //will return the actual send stream response
			{
				errorMessage = "Failed to send data to server";
				return false;
			}
			errorMessage = "";
			return true;
		}

		/// <summary>
		/// Send a communication handshake in different forms based on the Command ID provided in the method parameters below
		/// </summary>
		/// <param name="commandId">USSD Command to be sent</param>
		private void SendProtocolPdu(Protocol.Components.CommandId commandId)
		{
			if(_connection == null || !_connection.Connected)
			{
				return;
			}

			Protocol.UssdPdu pdu;
			switch (commandId)
			{
				case Protocol.Components.CommandId.UssdBind:
					lock (_lockObj) {
						// A bind is sent only while not bound, so a repeated connect does not log
						// in twice.
						if (_bound) return;
					}
					pdu = new Protocol.UssdBind(new Protocol.Components.UssdHeader(Protocol.Components.CommandId.UssdBind, Protocol.Helpers.Encoder.Null, Protocol.Helpers.Encoder.NotUsed, Protocol.Helpers.Encoder.NotUsed))
						{
							AccountName    = _userName,
							InterfaceVersion = _interfaceVersion,
							Password       = _password,
							SystemType     = Protocol.Helpers.Encoder.Null.ToString()
						};
					break;

				case Protocol.Components.CommandId.UssdShake:
					lock (_lockObj) {
						// If the last handshake got no response before this tick, the link is
						// taken as dead and closed instead of sending another handshake.
						if (!_handShaken) {
							_error.Report(5701);
							_bound = false;
                            OnDisconnect();
							return;
						}
						// Handshakes are only sent after login. Until then the tick does nothing
						// and leaves _handShaken unchanged.
						if (!_bound) return;
						// Cleared before sending. A UssdShakeResp sets it back to true, and if it
						// is still false on the next tick, the link is dropped.
						_handShaken = false;
					}
					pdu = new Protocol.UssdShake(new Protocol.Components.UssdHeader(Protocol.Components.CommandId.UssdShake, Protocol.Helpers.Encoder.Null, Protocol.Helpers.Encoder.NotUsed, Protocol.Helpers.Encoder.NotUsed));
					break;

				case Protocol.Components.CommandId.UssdUnBind:
					lock (_lockObj) {
						if (!_bound) return;
					}
					pdu = new Protocol.UssdUnBind(new Protocol.Components.UssdHeader(Protocol.Components.CommandId.UssdUnBind, Protocol.Helpers.Encoder.Null, Protocol.Helpers.Encoder.NotUsed, Protocol.Helpers.Encoder.NotUsed));
					break;

				default:
					pdu = null;
					break;
			}

			if (pdu == null) return;

			var byteArray = Protocol.UssdPdu.Encode(pdu);
			// Bind PDUs are kept out of the communication log because they contain the account
			// password.
			if (SmsServer.CanLogComm && commandId != Protocol.Components.CommandId.UssdBind) {
				SmsServer.Logwriter.Log("<-", SerializePdu(byteArray));
			}
			_connection.Send(byteArray);
		}

		/////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Serializes the PDU to a hex string
		/// </summary>
		/// <param name="ba">Byte array to hexify</param>
		/// <returns>Hex string of bytearray representation</returns>
		public string SerializePdu(byte[] ba)
		{
			// Bytes {0x0A, 0xFF} give "0AFF", with no separators, since BitConverter puts "-"
			// between each byte.
			return BitConverter.ToString(ba).Replace("-","");
		}
		
		/// <summary>
		/// Deserializes the PDU from a hex string
		/// </summary>
		/// <param name="hex">String of byte hex length to deserialize to bytes</param>
		/// <returns>Deserialized byte array</returns>
		public byte[] DeserializePdu(string hex)
		{
			// The input is read two hex digits per byte, so "0AFF" gives {0x0A, 0xFF}.
			int len = hex.Length;
			var ret = new byte[len / 2];
			for (int i = 0; i < len; i += 2) {
				ret[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
			}

			return ret;
		}
	}

	
}
