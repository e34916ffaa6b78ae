/*
 * Passes each message field through a presence table that maps field names to codes. With
 * ignorePresence set, getters return raw values. Otherwise a field missing from the table reads as
 * empty, an "O" field without a value reads as empty, and any other listed field without a value
 * throws. SetValuesFromStringArray turns the checks off before a subclass fills fields from split
 * text; setPresence turns them back on.
 */
using System;
using System.Collections.Generic;
namespace Ozeki
{
    public class OzPDU_UCPBase : OzPDU
    {
        public Dictionary<string, string> Presence;
        public bool ignorePresence;

        public void setPresence(Dictionary<string, string> newPresence)
        {
            this.ignorePresence = false;
            this.Presence = newPresence;
        }
        public void setPresence()
        {
            this.ignorePresence = false;
        }

        protected string getMemberPresence(string memberName)
        {
            if (Presence == null)
            {
                return "-";
            }
            if (!Presence.ContainsKey(memberName))
            {
                return "-";
            }
            if (Presence[memberName] == null)
            {
                return "-";
            }
            return Presence[memberName].ToString();
        }

        /// <summary>
        /// Any code other than "O" counts as mandatory here; a value that is set is returned
        /// unchanged whatever its code.
        /// </summary>
        protected string getMember(string memberValue, string memberName)
        {
            if (this.ignorePresence)
            {
                return memberValue;
            }

            string presenceMemberValue = getMemberPresence(memberName);
            if (presenceMemberValue == "-")
            {
                return "";
            }
            else
            {
                if (memberValue == null)
                {
                    if (presenceMemberValue == "O")
                    {
                        return "";
                    }
                    else
                    {
                        throw new System.NullReferenceException(memberName);
                    }
                }
                else
                {
                    return memberValue;
                }
            }
        }

        public OzPDU_UCPBase() : base()
        {
            // Starts empty, so with checks on, every field reads as "" until entries are added.
            this.Presence = new Dictionary<string, string>();
        }

        public void SetValuesFromStringArray(OzLogSource logSource, string[] Values)
        {
            this.ignorePresence = true;
            SetValuesFromStrArray(logSource, Values);
        }

        protected virtual void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
        }
    }
}
