/*
 * Handles AUTHENTICATE with the PLAIN mechanism, reusing the credential check and replies of
 * OzImapCommand_Login. A non-empty _responseBody marks the command as waiting for the client's
 * base64 credentials: AppendCommandParams sets it, IsCompleted reports false while it is set, and
 * AppendCommandData clears it and runs the check.
 */
using System;
using System.Linq;
using System.Text;

namespace Ozeki
{
	/// <summary>Stores the parameters and returns the response of the IMAP AUTHENTICATE command.</summary>
	class OzImapCommand_Authenticate : OzImapCommand_Login
	{
		AuthMethodType _authMethod;
		enum AuthMethodType
		{
			PLAIN = 0,
			CRAM_MD5
		}
		string _responseBody = "";
		
		public override void AppendCommandParams(string commandParams)
		{
			string[] mechParts = commandParams.Split(new char[] { ' ' }, 2);
			// Only PLAIN is set up; any other mechanism leaves _responseBody empty, so the command
			// completes at once and the inherited reply is NO while the session is still
			// NotAuthenticated.
			if (mechParts[0].ToUpperInvariant() == "PLAIN")
			{
				_responseBody = "+";
				_authMethod = AuthMethodType.PLAIN;
				// An initial response on the same line is handled as the continuation data.
				if (mechParts.Length > 1)
				{
					AppendCommandData(mechParts[1]);
				}
			}
		}
		
		public override bool IsCompleted()
		{
			if (_responseBody == "+")
			{
				return false;
			}
			return true;
		}
		
		public override void AppendCommandData(string commandData)
		{
			_responseBody = "";
			commandData = commandData.Trim();
			// Input that is too short is dropped without a check, leaving the session state
			// unchanged.
			if (commandData.Length < 8)
			{
				return;
			}
			string plainUserPass = CyneTraStrings.DecodeFromBase64String(commandData);
			// A leading NUL is an empty authorization identity; once it is removed, the first two
			// NUL-separated parts become user and password.
			if (plainUserPass.StartsWith("\0"))
			{
				plainUserPass = plainUserPass.Substring(1);
			}
			if (! plainUserPass.Contains('\0'))
			{
				return;
			}
			string[] userPass = plainUserPass.Split('\0');
			string user = userPass[0].Trim();
			string pass = userPass[1].Trim();
			handleIn_AuthenticationRequest(user, pass);
		}
	
		protected override string GetResponseSafe()
		{
			// While credentials are awaited, the continuation request "+" is sent instead of the
			// tagged reply.
			if (! string.IsNullOrEmpty(_responseBody))
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("+\r\n");
				return sb.ToString();
			}
			return base.GetResponseSafe();
		}
	}
}
