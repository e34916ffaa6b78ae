/*
 * Defines a serializable peer message with no fields of its own. It is recognised by its fixed
 * command ID and returns 300 from the base class's validity-period hook.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("OzPDU_U2U_Pong")]
    [DataContract(Name = "OzPDU_U2U_Pong", Namespace = "Ozeki")]
	public class OzPDU_U2U_Pong : OzPDU_U2U
    {
        #region Message attributes
        public const string CommandID = "4ba2bb45-5086-48bd-bf33-6ce89b877efd";

        [DataMember]
        public override string Command
        {
            get { return CommandID; }
        }
        #endregion

        public OzPDU_U2U_Pong()
		{
		}

        protected override int getValidityPeriodInSeconds()
        {
            return 300;
        }
    }
}
