/*
 * Data-contract message with no payload of its own and a fixed Command ID. Like the other short
 * messages here, it overrides validity to 300 seconds.
 */
using System.Runtime.Serialization;
using Ozeki.Common;
using Ozeki.Interface.App;

namespace Ozeki {
    /// <summary>
    /// Child of <see cref="OzPDU_U2U"/>.
    /// </summary>
    [OzA_NiceTypeName("OzPDU_U2U_Pong")]
    [DataContract(Name = "OzPDU_U2U_Pong", Namespace = "Ozeki")]    
    public class OzPDU_U2U_Pong : OzPDU_U2U {
        public const string CommandID = "4ba2bb45-5086-48bd-bf33-6ce89b877efd";
        [DataMember]
        public override string Command { get { return CommandID; } }
        public OzPDU_U2U_Pong() { }
        protected override int getValidityPeriodInSeconds() { return 300; }
    }
}
