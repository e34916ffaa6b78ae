/*
 * Pairs a script string with a timestamp and a list of tab IDs; ToString returns only the script
 * text.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public struct OzExecute
    {
        public List<string> BTabIDs { get; set; }

        public int TimeStamp;
        public string Execute;

        public OzExecute(int time, string execute)
        {
            TimeStamp = time;
            Execute = execute;
            // A default-constructed struct leaves BTabIDs null; only this constructor creates the
            // list.
            BTabIDs = new List<string>();
        }

        public override string ToString()
        {
            return Execute;
        }
    }
}
