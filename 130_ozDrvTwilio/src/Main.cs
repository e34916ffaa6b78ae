/*
 * An SMS connection driver that sends text messages through the Twilio REST client and receives
 * inbound messages through its own HTTP listener. OnInit must run first because it creates the
 * logger and config that the other methods use. OnConnect validates the credentials, checks that
 * the account is active and then starts the listener. OnSubmit sends each outgoing message. Each
 * inbound request is parsed into a TwilioRequest, checked for SID format, account and signature,
 * and then passed to SmsServer.MessageReceived. OnDisconnect stops the listener, which ends the
 * chain of callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using ozConnectionAPI;
using Twilio;
using System.IO;
using ozSupportedHttp;

namespace ozDrvTwilio
{
	/// <summary>
	/// Holds one config, logger, REST client and listener per driver instance; httpListener is
	/// shared between connect/disconnect and the listener callbacks.
	/// </summary>
	class Main : OzConnectionEventsImpl
	{
		//config form
		private ozDriverTwilioConfigForm configForm;
		private Logger logger;
		private TwilioConfig config;
		private TwilioRestClient twClient;
		private ozSupportedHttpListener httpListener;

		public override System.Windows.Forms.Form OnGetConfigformControl()
		{
			// Created on first request; later calls return the same form instance.
			return configForm ?? ( configForm = new ozDriverTwilioConfigForm() );
		}

		public override string OnGetConfigFormControlName()
		{
			return "ozDrvTwilio.ozDriverTwilioConfigForm";
		}


        public override void OnInit()
        {
			Description.ServiceProviderConnectionName = "Twilio Connection";
			Description.ServiceProviderConnectionDescription = "The Twilio connection allows you to send and receive SMS messages through Twilio service. The SMS messages contain maximum 160 characters.The messages are submitted over the Internet. It can receive incoming messages through built in webserver.";
			Description.ServiceProviderProtocol = "Twilio";
			Description.ServiceProviderConnectionIcon80X56 = "twilio.gif";
			Description.Page = "IP SMS connections, service provider specific (SMS)";
			Description.LicenceName = "TWI";
			Description.Order = 29;

			// Without a server, logger and config stay null, yet later methods use them without
			// checks.
			if ( SmsServer != null )
			{
				logger = new Logger( SmsServer.Logwriter );	//we need a different logging structure for more information (configured, submitted, statuscode, etc)
				config = new TwilioConfig( SmsServer.Logwriter );
			}
		}

		public override void OnConfigure( CyneTra.ozHashtable settings, StringBuilder error )
		{
			config.Configure( settings, error );

			// Delivery reports are switched off both on the server and in the stored settings, so
			// the two agree.
			SmsServer.DeliveryReportRequest = false;
            settings["DeliveryReport"] = false;

		}

		public override int OnConnect()
		{
			// Returning 0 means not connected, and 1 means connected.
			if ( String.IsNullOrEmpty( config.AccountSID ) || String.IsNullOrEmpty( config.AuthToken ) )
			{
				logger.Report( Logger.WARN_DRIVER_CANNOTCONNECT_UNCONFIGURED );
				return 0;
			}

			this.twClient = new TwilioRestClient( config.AccountSID, config.AuthToken );

			Twilio.Account acc = this.twClient.GetAccount();

			// The null check guards ToLower, and the short-circuiting && means the web server
			// starts only for an active account.
			if ( acc.Status != null && acc.Status.ToLower() == "active" && WebServerStart() )
			{
				return 1;
			}
			else
			{
				// An inactive account with no REST exception, or a failed listener start, returns
				// 0 without logging here; WebServerStart logs its own failure.
				if ( acc.RestException != null )
				{
					logger.Report( Logger.INFO_TWILIO_CONNECTION_FAILED, "MSG", acc.RestException.Message, "MINFO", acc.RestException.MoreInfo );
					return 0;
				}
			}

			return 0;
		}

		public override void OnDisconnect()
		{
			this.WebServerStop();
			base.OnDisconnect();
		}

		public override void OnShutdown()
		{
			base.OnShutdown();
		}

		/// <summary>
		/// Result codes are 0 when Twilio accepted the message, 1 when it was rejected or is not
		/// SMS:TEXT, and 3 on any exception, for example when twClient is still null because
		/// OnConnect never succeeded.
		/// </summary>
		public override int OnSubmit( OzConnectionSMS sms, ref int errorCode, ref string errorMessage )
		{
			try
			{
				if ( sms.MessageType == "SMS:TEXT" )
				{
					SMSMessage message = this.twClient.SendSmsMessage( sms.Sender, sms.Receiver, sms.MessageData );

					if ( message.RestException != null )
					{
						logger.Report( Logger.ERROR_TWILIO_SENDING, "ENV", sms.ToString(), "MSG", message.RestException.Message, "MINFO", message.RestException.MoreInfo );
						return 1;
					}

					// Success here only means Twilio accepted the request, so its status is logged
					// as pending delivery.
					logger.Report( Logger.INFO_TWILIO_DELIVERY_PENDING, "MSGID", sms.MessageId, "STATUS", message.Status );
				}
				else
				{
					logger.Report( Logger.INFO_TWILIO_NOT_SUPPORTED_TYPE );
					return 1;
				}

				// return success
				return 0;

			}
			catch ( Exception )
			{
				return 3;
			}
		}

		private bool WebServerStart()
		{
			try
			{
				httpListener = new ozSupportedHttpListener();

				httpListener.Prefixes.Add( config.WebServerUrl );
				httpListener.Start();

				if ( httpListener.IsListening )
				{
					// Keeps 20 accepts outstanding so up to 20 requests can be picked up at once;
					// each callback re-arms one, which holds the count steady.
					for ( int i = 0; i < 20; ++i )
					{
						httpListener.BeginGetContext( RequestReceivedCallback, null );
					}

					return true;
				}
				else
				{
					logger.Report( Logger.INFO_TWILIO_WEBSERVERSTART_FAILED, "MSG", "" );
					return false;
				}
			}
			catch ( Exception exc )
			{
				logger.Report( Logger.INFO_TWILIO_WEBSERVERSTART_FAILED, "MSG", exc.Message );
				return false;
			}
		}

		private void WebServerStop()
		{
			try
			{
				if ( httpListener != null )
				{
					if ( httpListener.IsListening )
					{
						httpListener.Stop();
					}

					// Any exception is swallowed so that OnDisconnect still reaches
					// base.OnDisconnect.
					httpListener.Prefixes.Remove( config.WebServerUrl );
					httpListener.Close();
					httpListener = null;
				}
			}
			catch ( Exception )
			{

			}
		}

		private void RequestReceivedCallback( IAsyncResult ar )
		{
			// Callbacks that complete after WebServerStop has nulled the listener are ignored.
			if ( httpListener == null )
			{
				return;
			}

			try
			{
				ozSupportedHttpListenerContext ctxt;
				// EndGetContext sits inside try/finally so that even a failing call re-arms an
				// accept and the pool of 20 does not shrink.
				try
				{
					ctxt = httpListener.EndGetContext( ar );
				}
				finally
				{
					//continue listening for requests, except when the driver is about to disconnect
					if ( httpListener.IsListening )
					{
						httpListener.BeginGetContext( RequestReceivedCallback, null );
					}
				}

				ozSupportedHttpListenerRequest request = ctxt.Request;
				ozSupportedHttpListenerResponse response = ctxt.Response;

				// ProcessRequest catches and logs its own errors, so the reply below is sent
				// whatever the outcome.
				ProcessRequest( request );

				//build answer
				string responseString = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?> <Response></Response>";

				// Despite the variable name this is UTF-8; ContentLength64 is set from the byte
				// count before anything is written.
				System.Text.Encoding ascii_encoder = System.Text.Encoding.UTF8;
				byte[] b_responseString = ascii_encoder.GetBytes( responseString );
				response.ContentLength64 = b_responseString.Length;
				Stream output = response.OutputStream;
				output.Write( b_responseString, 0, b_responseString.Length );
				output.Close();
			}
			catch ( Exception )
			{


			}
		}

		private void ProcessRequest( ozSupportedHttpListenerRequest request )
		{
			try
			{
				if ( request.HasEntityBody )
				{
					//
					// Read whole packet.
					//
					string request_message = new StreamReader( request.InputStream, Encoding.UTF8 ).ReadLine();
					// Only the first line of the body is read, and the form-encoded parameters are
					// expected to arrive on that line.
					TwilioRequest twilioRequest = null;
					ProcessMessage( request_message, out twilioRequest );

					string smsSid = twilioRequest.SmsSid;
					string accountSid = twilioRequest.AccountSid;
					if ( !String.IsNullOrEmpty( smsSid ) && !String.IsNullOrEmpty( accountSid ) )
					{
						// Both SIDs must be exactly 34 characters.
						if ( smsSid.Length != 34 || accountSid.Length != 34 )
						{
							this.Log( "Required format mismatch SmsSid or AccountSid not 34 characters long." );
							return;
						}

						// An ordinal, case-sensitive comparison against the configured account.
						if ( accountSid != this.config.AccountSID )
						{
							this.Log( "The configured AccountSid does not match with the AccountSid of the web request." );
							return;
						}

						// The signature is checked over the same raw line that was parsed, before
						// any message is handed on.
						if ( !SignatureMatches( request, request_message ) )
						{
							this.Log( "The X-Twilio-Signature of the web request does not match the configured AuthToken." );
							return;
						}

						string from = twilioRequest.From;
						string to = twilioRequest.To;

						// Body is not validated, so MessageData can be null when the request has
						// no Body parameter.
						if ( !String.IsNullOrEmpty( from ) && !String.IsNullOrEmpty( to ) )
						{
							OzConnectionSMS message = new OzConnectionSMS();
							message.Sender = from;
							message.Receiver = to;
							message.MessageData = twilioRequest.Body;

							this.SmsServer.MessageReceived( message );
						}

						else
						{
							this.Log( "Required format mismatch. From or To is empty." );
						}
					}
					else
					{
						//log that there is something wrong and print what it is
						this.Log( "Required format mismatch. SmsSid or AccountSid is empty." );
					}
				}
				else
				{
					// Bodyless requests are always logged, unlike the Log calls, which depend on
					// CanLogComm.
					logger.Report( Logger.INFO_TWILIO_INBOUNDMESSAGE_NOT_SMS, "MSG", "Request content body is empty" );
				}
			}
			catch ( Exception exc )
			{
				logger.Report( Logger.ERROR_TWILIO_REQUESTPROCESS, "MSG", exc.Message );
			}
		}

		private void ProcessMessage( string message, out TwilioRequest request )
		{
			// Unknown keys are ignored and a repeated key overwrites the earlier one. A pair
			// without '=' throws IndexOutOfRangeException, which ProcessRequest catches. For
			// "Body=a=b" the split gives ["Body","a","b"], so Body becomes "a".
			request = new TwilioRequest();

			foreach ( string[] keyvaluePair in ParseMessage( message ) )
			{
				string key = keyvaluePair[ 0 ];
				string val = CyneTra.OzHttpUtility.UrlDecode( keyvaluePair[ 1 ] );

				switch ( key )
				{
					case "SmsSid":
						request.SmsSid = val;
						break;

					case "AccountSid":
						request.AccountSid = val;
						break;

					case "From":
						request.From = val;
						break;

					case "To":
						request.To = val;
						break;

					case "Body":
						request.Body = val;
						break;
				}
			}
		}

		private IEnumerable<string[]> ParseMessage( string message )
		{
			// The names and values are still URL-encoded; callers decode them.
			string[] parameters = message.Split( new char[] { '&' } );

			foreach ( string p_v in parameters )
			{
				yield return p_v.Split( new char[] { '=' } );
			}
		}

		/// <summary>
		/// Twilio signs each request: HMAC-SHA1, keyed by the auth token, of the URL it called followed by
		/// the POST parameters sorted by name, each name and value appended; base64 in X-Twilio-Signature.
		/// </summary>
		private bool SignatureMatches( ozSupportedHttpListenerRequest request, string message )
		{
			List<string[]> parameters = new List<string[]>( ParseMessage( message ) );
			// Sorted by decoded name in ordinal order, so uppercase names come before lowercase
			// ones.
			parameters.Sort( ( a, b ) => String.CompareOrdinal( CyneTra.OzHttpUtility.UrlDecode( a[ 0 ] ), CyneTra.OzHttpUtility.UrlDecode( b[ 0 ] ) ) );

			StringBuilder data = new StringBuilder( request.Url.AbsoluteUri );
			foreach ( string[] keyvaluePair in parameters )
			{
				data.Append( CyneTra.OzHttpUtility.UrlDecode( keyvaluePair[ 0 ] ) ).Append( CyneTra.OzHttpUtility.UrlDecode( keyvaluePair[ 1 ] ) );
			}

			using ( System.Security.Cryptography.HMACSHA1 hmac = new System.Security.Cryptography.HMACSHA1( Encoding.UTF8.GetBytes( config.AuthToken ) ) )
			{
				// A missing header yields null, which never equals the base64 string, so the check
				// fails.
				return Convert.ToBase64String( hmac.ComputeHash( Encoding.UTF8.GetBytes( data.ToString() ) ) ) == request.Headers[ "X-Twilio-Signature" ];
			}
		}

		private void Log( string message )
		{
			// Only logged when communication logging is enabled, and always under the
			// INBOUNDMESSAGE_NOT_SMS code.
			if ( this.SmsServer.CanLogComm )
			{
				this.logger.Report( Logger.INFO_TWILIO_INBOUNDMESSAGE_NOT_SMS, "MSG", message );
			}
		}
	}
}
