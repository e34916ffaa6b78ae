/*
 * Website vCard item, rendered as a URL line when the address is not blank.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzVCardUrl", Namespace = "Ozeki")]
    public class OzVCardUrl : OzVCardItem
    {
        /// <summary>
        /// Shown as a hyperlink in lists and edited in a URL box on the form.
        /// </summary>
        [DataMember]
        [OzA_List("WebsiteURL", Type=typeof(OzGPC_Hyperlink))]
        [OzA_Form("WebsiteURL", Label="Website URL" ,Type=typeof(OzGPC_UrlBox), TabPage="General",
            GroupBox="Availability")]
        public string Url
        {
            get;
            set;
        }

        /// <summary>
        /// create GetValue method
        /// </summary>
        /// <returns>vCard data</returns>
        public override string GetValue()
        {
            if (IsEmptyField(this.Url))
            {
                return string.Empty;
            }

            // The address is written as typed, without any check of its form.
            return @"URL:" + Url + OzVCardItem.EndOfLine;
        }
    }

}
