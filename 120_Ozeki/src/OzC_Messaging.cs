/*
 * Base for messaging connections that fills the IOzClusterConnection endpoint name, empty by
 * default, and puts it in front of the short description.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace Ozeki
{
    #region connection Messaging
    [Serializable]
	[OzA_NiceTypeName("Messaging connection", ShortName = "Messaging")]
	[OzA_Description("Create messaging network connections. E-mail, SMS, Push notifications and other messaging connections.")]
	[OzA_Icon("ChatUser_TypeIcon.svg")]
	[DataContract(Name = "OzC_Messaging", Namespace = "Ozeki")]
    public class OzC_Messaging : OzC, IOzClusterConnection
    {
        #region IOzClusterConnection Members
        public virtual String EndpointName
        {
            get { return ""; }
        }


        /// <summary>
        /// A non-empty endpoint name is followed by a semicolon: EndpointName "ep1" and base text
        /// "x" give "ep1;x", while an empty name leaves the base text alone.
        /// </summary>
        protected override string GetShortDesc()
        {
            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrEmpty(EndpointName))
            {
                sb.Append(EndpointName);
                if(EndpointName.Length > 0)
                {
                    sb.Append(";");
                }
            }
            sb.Append(base.GetShortDesc());

            return sb.ToString();
        }
        #endregion

	}
	#endregion
}
