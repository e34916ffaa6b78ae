/*
 * Builds an operation of type OT_LIST_MANAGEMENT with an originator, STYP, a fixed VERS of 0100
 * and LAdC, and carries no password.
 */
namespace Ozeki
{
    public class OzPDU_UCP_61_Operation_ProvisioningActions : OzPDU_UCP_60_Operation
    {
        public OzPDU_UCP_61_Operation_ProvisioningActions() { }

        public OzPDU_UCP_61_Operation_ProvisioningActions(string trn, string  oAdC, string  sTYP, string  lAdC)
        {
            // Presence is built before any field is set. Unlike the session-management operation,
            // PWD and NPWD are marked - and LAdC is mandatory.
            this.createPresence();
            this.setPDUHeader(trn, "O", OT_LIST_MANAGEMENT);
            this.OAdC = oAdC;
            this.STYP = sTYP;

            this.VERS = "0100";

            this.LAdC = lAdC;           
        }

        /// <summary>
        /// Replaces any existing Presence and clears ignorePresence.
        /// </summary>
        private void createPresence()
        {
            this.Presence = new global::System.Collections.Generic.Dictionary<string, string>();
            this.Presence.Add("OAdC", "M");
            this.Presence.Add("OTON", "O");
            this.Presence.Add("ONPI", "O");
            this.Presence.Add("STYP", "M");
            this.Presence.Add("PWD", "-");
            this.Presence.Add("NPWD", "-");
            this.Presence.Add("VERS", "M");
            this.Presence.Add("LAdC", "M");
            this.Presence.Add("LTON", "O");
            this.Presence.Add("LNPI", "O");
            this.Presence.Add("OPID", "-");
            this.Presence.Add("RES1", "-");
            this.ignorePresence = false;
        }
    }
}
