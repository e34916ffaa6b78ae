/*
 * Holds one timing record as a key and an info string, both shown as list columns. A record whose
 * key and info are both empty works as a separator and prints as a dashed line.
 */
using System;

namespace Ozeki
{
    [Serializable]
    public class DiagnosticTimeInfo : OzManagedItemWithName
    {
        [OzA_List("Key")]
        public string Key { get; private set; }
        [OzA_List("Info")]
        public string Info { get; private set; }
        public DiagnosticTimeInfo(string key, string info)
        {
            Key = key;
            Info = info;

            return;
        }
        public DiagnosticTimeInfo()
        {
            Key = string.Empty;
            Info = string.Empty;

            return;
        }

        /// <summary>
        /// Builds a new instance on each read, so two callers never share one object.
        /// </summary>
        public static DiagnosticTimeInfo Empty { get { return new DiagnosticTimeInfo(); } }
        public bool IsEmpty()
        {
            // Null and empty count the same here, and both fields must be empty.
            return string.IsNullOrEmpty(Key) && string.IsNullOrEmpty(Info);
        }

        public override string ToString()
        {
            if (IsEmpty() == false)
            {
                return Key + ": " + Info;
            }
            else
            {
                return "------------------------------";
            }
        }
    }
}
