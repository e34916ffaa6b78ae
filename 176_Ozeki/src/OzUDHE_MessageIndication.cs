/*
 * Message indication element with IEI 1 that packs an action, an indication type and a message
 * count into two bytes; by default it stores a voice indication with count zero.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki {
	[Serializable]
	[DataContract(Name = "OzUDHE_MessageIndication", Namespace = "Ozeki")]
	public class OzUDHE_MessageIndication : OzUDHE {
		public const int IeiMessageIndication = 1;
		public enum Action { [OzA_NiceTypeName("Discard")] Discard = 0, [OzA_NiceTypeName("Store")] Store = 1 };
		public enum Type { [OzA_NiceTypeName("Voice")] Voice = 0, [OzA_NiceTypeName("Fax")] Fax = 1, [OzA_NiceTypeName("E-mail")] Email = 2, [OzA_NiceTypeName("Other")] Other = 3, [OzA_NiceTypeName("Video")] Video = 4 };
		public enum Activity { [OzA_NiceTypeName("Active")] Active = 0, [OzA_NiceTypeName("Inactive")] Inactive = 1 };
		[DataMember]
		public Action ActionAfterUpdate { get; set; }
		[DataMember]
		public Type IndicationType { get; set; }
		[DataMember]
		public int NumberOfMessages { get; set; }

		/// <summary>
		/// First byte: bit 7 is the action (Store = 1) and bits 0-6 the type; second byte is the
		/// count, truncated to 8 bits. Example: Store, Email, 3 gives 0x82, 0x03.
		/// </summary>
		public override byte[] IEIValue {
			get {
				Action action = ActionAfterUpdate;
				int type = (int)IndicationType;
				byte b1 = (byte)(((int)action << 7) | type);
				byte b2 = (byte)NumberOfMessages;
				return new byte[] { b1, b2 };
			}
			// Values not exactly two bytes long are ignored; type codes above 4 are kept as
			// undefined enum values.
			set {
				if(value.Length==2) {
					ActionAfterUpdate=(Action)Enum.ToObject(typeof(Action), value[0]>>7);
					IndicationType=(Type)Enum.ToObject(typeof(Type), value[0] & 0x7F);
					NumberOfMessages=value[1];
				}
			}
		}
		public OzUDHE_MessageIndication() : this(Action.Store, Type.Voice, 0) { }
		public OzUDHE_MessageIndication(Type indicationType, int numberOfMessages):this(Action.Store, indicationType, numberOfMessages){}
		public OzUDHE_MessageIndication(Action actionAfterUpdate, Type indicationType, int numberOfMessages) {
			IEI = IeiMessageIndication;
			ActionAfterUpdate = actionAfterUpdate;
			IndicationType = indicationType;
			NumberOfMessages = numberOfMessages;
		}
		public override string ToString() {
			return "Action after update: " + ActionAfterUpdate.ToString() + ", Indication type: " + IndicationType.ToString() + ", Number of messages: " + NumberOfMessages.ToString();
		}
	}
}
