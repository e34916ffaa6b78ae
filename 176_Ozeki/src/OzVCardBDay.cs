/*
 * Renders the birthday as a vCard BDAY line, or nothing when it is unset.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzVCardBDay", Namespace = "Ozeki")]
    public class OzVCardBDay : OzVCardItem
    {
        [DataMember]
        [OzA_Form("Birthday",Label="Birthday",Type=typeof(OzGPC_DatePicker), TabPage="General", GroupBox="Additional")]
        public DateTime BirthDay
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
            // DateTime.MinValue is the default of an unset DateTime, so a birthday that was never
            // picked yields no line.
            if (BirthDay == DateTime.MinValue)
            {
                return string.Empty;
            }

            // Formatted as eight digits, year then month then day, with no separators.
            return @"BDAY:" + BirthDay.ToString("yyyyMMdd") + OzVCardItem.EndOfLine;
        }
    }

}
