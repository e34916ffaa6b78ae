/*
 * Pairs an SQL statement with its message, as consumed by executeUpdateAndSend.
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
