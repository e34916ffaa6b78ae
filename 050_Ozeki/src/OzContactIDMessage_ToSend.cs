/*
 * A stored outgoing message that pairs a keyword with a Contact ID alarm. It is serialized by data
 * contract, and both properties are shown in lists and on the edit form.
 */
using System.Runtime.Serialization;
using Ozeki;
using Ozeki.VoIP;

namespace Ozeki
{

    [OzA_NiceTypeName("Contact ID message")]
    [OzA_Icon("RunJobs_top_menu.svg")]
    [OzA_Description("A contact ID message to be used for the sending through the contact ID alarm sender")]
    [DataContract(Name = "OzContactIDMessage_ToSend", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionTitle = "Contact ID alarm", DescriptionLabel = "Please specify the details of the contact ID alarm message")]
    public class OzContactIDMessage_ToSend : OzManagedItem
    {
        /// <summary>
        /// The form text says this is matched against message text, either exactly or as a
        /// case-insensitive regular expression wrapped in slashes, and that a blank keyword matches
        /// everything. This class only stores the value and does no matching itself.
        /// </summary>
        [DataMember]
        [OzA_List("Keyword")]
        [OzA_Form("Keyword", GroupBox = "Keyword", Label = "Keyword", Description = "This alert will be sent if the message text matches the following: ",
            Popup = "Enter the exact content or a regular expression. Patterm matching is case insensitive. e.g.: To find a certain word you may use the following regular expression: /.*myword.*/. Leave blank to match all.",
            Below = "Examples:<br><i>Hello world</i> <B>exact match</B>" +
                "<BR><i>/^Hello.*/</i> <B>starts with</B>" +
                "<BR><i>/.*world.*/</i> <B>contains</B>" +
                "<BR><i>/[0-9]+/</i> <B>numbers only</B>" +
                "<BR><i>/(.*start.*)|(.*run.*)/</i> <B>contains start or run</B>" +
                "<BR>")]
        public string Keyword { get; set; }

        [DataMember]
        [OzA_Form("Alarm message", GroupBox = "Alarm message")]
        [OzA_List("Alarm message")]
        public ContactIdAlarm AlarmMessage { get; set; }
    }

}
