/*
 * Base class for one FETCH data item. CreateResponse renders the item for one message and returns
 * an empty string by default. Subclasses can accept a section or partial argument by overriding
 * the two support flags and their setters, which do nothing here.
 */
namespace Ozeki
{
    using Ozeki.EmailParser;

    internal class OzImapFetchDataItem
    {
        /// <summary>
        /// The IMAP session this item answers for.
        /// </summary>
        public OzP_EmailImapServer Session;

        public virtual string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            return "";
        }

        /// <summary>
        /// Null or empty text becomes NIL. Anything else is wrapped in double quotes, so abc
        /// becomes "abc".
        /// </summary>
        protected static string AddQM(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "NIL";
            }
            return ("\"" + text + "\"");
        }

        /// <summary>
        /// Empty text or the literal "NIL" stays NIL. Otherwise the value is wrapped in
        /// parentheses, so a b becomes (a b).
        /// </summary>
        protected static string CreateStruct(string value)
        {
            if (string.IsNullOrEmpty(value) || (value == "NIL"))
            {
                return "NIL";
            }
            return ("(" + value + ")");
        }

        public virtual bool IsPartialParamSupported
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsSectionParamSupported
        {
            get
            {
                return false;
            }
        }

        public virtual void SetPartialVal(string partialVal)
        {
        }

        public virtual void SetSectionVal(string sectionVal)
        {
        }
    }
}
