/*
 * Builds an operation of type OT_SESSION_MANAGEMENT. The constructor sets up Presence, writes the
 * header with O, then fills the originator, STYP, an encoded password and a fixed VERS of 0100.
 */
namespace Ozeki
{
    public class OzPDU_UCP_60_Operation_SessionManagement : OzPDU_UCP_60_Operation
    {
        public OzPDU_UCP_60_Operation_SessionManagement() { }

        public OzPDU_UCP_60_Operation_SessionManagement(string trn, string oAdC, string sTYP, string pWD, bool isGSM7bit)
        {
            this.createPresence();

            this.setPDUHeader(trn, "O", OT_SESSION_MANAGEMENT);

            this.OAdC = oAdC;
            this.STYP = sTYP;
            // isGSM7bit picks the encoder: EncodeStringDataToIRA when true, EncodeToIRA otherwise.
            if (isGSM7bit)
            {
                this.PWD = OzPDU_UCP_IRAEncoder.EncodeStringDataToIRA(pWD);
            }
            else
            {
                this.PWD = OzPDU_UCP_IRAEncoder.EncodeToIRA(pWD);
            }
            this.VERS = "0100";
        }

        /// <summary>
        /// Replaces any existing Presence with a new map that marks each field M, O or -, and
        /// clears ignorePresence.
        /// </summary>
        private void createPresence()
        {
            this.Presence = new global::System.Collections.Generic.Dictionary<string, string>();
            this.Presence.Add("OAdC", "M");
            this.Presence.Add("OTON", "O");
            this.Presence.Add("ONPI", "O");
            this.Presence.Add("STYP", "M");
            this.Presence.Add("PWD", "M");
            this.Presence.Add("NPWD", "O");
            this.Presence.Add("VERS", "M");
            this.Presence.Add("LAdC", "-");
            this.Presence.Add("LTON", "-");
            this.Presence.Add("LNPI", "-");
            this.Presence.Add("OPID", "O");
            this.Presence.Add("RES1", "-");
            this.ignorePresence = false;
        }
    }
}
