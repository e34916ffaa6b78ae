/*
 * Serves as the base for FETCH data items. By default an item accepts neither a [section] nor a
 * <partial>, so the Fetch parser rejects those, and it returns an empty response, which Fetch
 * treats as failure. CreateStruct and AddQM format values, mapping empty input to NIL.
 */
using System;
using Ozeki.EmailParser;

namespace Ozeki
{
    internal class OzImapFetchDataItem
    {
        /// <summary>
        /// Fetch sets this before each CreateResponse call.
        /// </summary>
        public OzP_EmailImapServer Session;

        public virtual string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            return "";
        }

        public virtual bool IsSectionParamSupported
        {
            get { return false; }
        }

        public virtual void SetSectionVal(string sectionVal)
        {
        }

        public virtual bool IsPartialParamSupported
        {
            get { return false; }
        }

        public virtual void SetPartialVal(string partialVal)
        {
        }

        protected static string CreateStruct(string value)
        {
            if (String.IsNullOrEmpty(value) || value == "NIL")
            {
                return "NIL";
            }
            return "(" + value + ")";
        }

        protected static string AddQM(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return "NIL";
            }
            return @"""" + text + @"""";
        }
    }
}
