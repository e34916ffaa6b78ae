/*
 * Pairs an SQL statement with the message it concerns, so both travel together.
 */
namespace Ozeki
{
    public class OzDbMessageUpdateEntry
    {
        public string SQLString;
        public OzMessage Message;

        public OzDbMessageUpdateEntry(string sql, OzMessage message)
        {
            SQLString = sql;
            Message = message;
        }
    }
}
