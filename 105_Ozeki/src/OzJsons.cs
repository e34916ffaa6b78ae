/*
 * Data-contract shapes for the JSON API: a request carrying an action name, and a response
 * carrying status and error message.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract]
    public class OzJsonApiRequest
    {
        public OzJsonApiRequest(string action)
        {
            this.action = action;
        }

        /// <summary>
        /// Leaves action null until it is set.
        /// </summary>
        public OzJsonApiRequest() { }
        [DataMember]
        public string action;
    }

    [DataContract]
    public class OzJsonApiResponse
    {
        [DataMember]
        public string status;
        [DataMember]
        public string errormessage;
    }
}
