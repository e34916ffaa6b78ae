/*
 * Holds the subject rules: whether to replace the subject with the sender address, and the prefix
 * written in front of that address.
 */
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [DataContract(Name = "OzConf_EmailClient_EmailSubject", Namespace = "Ozeki")]
    public class OzConf_EmailClient_EmailSubject : OzManagedItem
    {
        [DataMember]
        [OzA_Form("ReplaceSubjectToFromAddress",
            Label = "",
            LabelPosition = OzA.LabelPosition.After,
            Order = -1,
            After = "Replace subject to 'from address'",
            TabPage = "Advanced",
            GroupBox = "Subject",
            GroupBoxHidden = true
        )]
        public virtual bool ReplaceSubjectToFromAddress { get; set; }

        [DataMember]
        [OzA_Form("SubjectPrefix",
            Label = "Subject prefix",
            Description = "You can configure a prefix to insert before the address in the email subject.",
            TabPage = "Advanced",
            GroupBox = "Subject")]
        public virtual string SubjectPrefix { get; set; }

        /// <summary>
        /// The defaults keep normal subjects. If replacement is switched on, the "From: " prefix
        /// plus the joining space gives two spaces before the address.
        /// </summary>
        public OzConf_EmailClient_EmailSubject()
        {
            ReplaceSubjectToFromAddress = false;
            SubjectPrefix = "From: ";
        }
    }
}
