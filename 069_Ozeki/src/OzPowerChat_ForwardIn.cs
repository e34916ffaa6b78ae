/*
 * Installs an incoming-message interceptor on connection C that takes messages arriving from a
 * host with an account power and feeds them into user-to-user routing. The message is readdressed
 * to this connection and the local station, wrapped in a chat PDU and passed to the host's
 * account.
 */
using Ozeki.RFC;
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("Forward in")]
	[DataContract(Name = "OzPowerChat_ForwardIn", Namespace = "Ozeki")]
	public class OzPowerChat_ForwardIn : OzPowerOfC
	{
		protected override void OwnerSet()
		{
			setupMsgInterceptor();
		}

		public override Type[] GetDependencies()
		{
			return new Type[] { typeof(OzPowerMessaging), typeof(OzPowerAccount) };
		}

		void setupMsgInterceptor()
		{
			C.Msg.RegisterInInterceptor(new OzMessageInterceptor("PowerChat/In/1", InInterceptorForChat), true);
		}

		bool InInterceptorForChat(OzMessageDeliveryTask task)
		{
			// Returning false leaves messages from hosts without an account power to other
			// handling.
			if ( (task.RoutingResult.From.PowerHost.HasPower<OzPowerAccount>() ) == false )
			{
				return false;
			}

			var nick = task.Message.FromAddress;

			var msg = task.Message;
			msg.ToConnection = C.ID;
			msg.ToStation = OzFeatureMyComputer.StationID;
			// A missing sender station is filled with the local one, so both ends of the PDU carry
			// a station.
			if(string.IsNullOrEmpty(msg.FromStation))
			{
				msg.FromStation = OzFeatureMyComputer.StationID;
			}

			var PDU = new OzPDU_U2U_ChatMessage(msg);

			//
			// To launch into U to U routing...
			//
			var account = C.PowerHost.GetPower<OzPowerAccount>().Account;
			// The account processes the PDU as a chat message from its user, with forwardToLocal
			// set to false.
			account.processFromUser_ChatMessage(PDU, forwardToLocal: false);

			// Remove task
			return true;
		}

	}
}
