/*
 * Defines a serializable peer message with no payload beyond its fixed command ID, so the request
 * is recognised by its type alone. It returns 300 from the base class's validity-period hook.
 */
using System.Runtime.Serialization;


namespace Ozeki
{
    [OzA_NiceTypeName("OzPDU_U2U_FriendInfoRequest")]
    [DataContract(Name = "OzPDU_U2U_FriendInfoRequest", Namespace = "Ozeki")]
    public class OzPDU_U2U_FriendInfoRequest : OzPDU_U2U
    {
        #region Message attributes
        public const string CommandID = "2c006fd0-5ecd-4f90-9680-8ecab5e534e7";

        [DataMember]
        public override string Command
        {
            get { return CommandID; }
        }
        #endregion

        public OzPDU_U2U_FriendInfoRequest()
        {
        }

        protected override int getValidityPeriodInSeconds()
        {
            return 300;
        }
    }
}
