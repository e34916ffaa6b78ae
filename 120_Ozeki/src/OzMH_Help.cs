namespace Ozeki
{
    /// <summary>
    /// Message handler for the "help" command: the connection answers with its help text.
    /// </summary>
    public class OzMH_Help
    {
        public const string CMD_Help = "help";

        public static OzProcResult In(IOzMH_Help c, string stringRep, OzMessage msg)
        {
            if (c == null || string.IsNullOrEmpty(stringRep))
                return OzProcResult.Ignored;

            if (stringRep.Trim().ToLower() != CMD_Help)
                return OzProcResult.Ignored;

            OzC conn = c as OzC;
            if (conn == null || conn.Msg == null)
                return OzProcResult.Ignored;

            conn.Msg.Reply(msg, c.GetHelpMsg());
            return OzProcResult.Processed;
        }
    }
}
