/*
 * Defines three routing modifiers that each rewrite one part of a passing message: its tags, its
 * text or its recipient address. Each one reports through ShouldApply whether it has been
 * configured and builds a summary line in GetName. Its Process method changes the message and sets
 * the result to Accept on success. OzRoutingRule calls Process only for modifiers whose
 * ShouldApply returned true, so Process itself does not re-check the configuration.
 */
using ObmeLia.Security;
using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Stores the configured tags as key/value pairs. KnownType registers the concurrent dictionary
    /// type with the data contract serializer.
    /// </summary>
    [KnownType(typeof(ConcurrentDictionary<string, string>))]
    [OzA_NiceTypeName("Tag")]
    [OzA_Icon("OzPCI_MessageReplace.svg")]
    [OzA_FormHeader(DescriptionLabel = "You can add, remove or modify tags of the message with custom value.")]
    [OzA_Description("You can add, remove or modify tags of the message with custom value.")]
    [DataContract(Name = "OzRoutingModifier_ReplaceTag", Namespace = "Ozeki")]
    public class OzRoutingModifier_ReplaceTag : OzRoutingModifier
    {
        #region Fields

        [DataMember]
        [OzA_NiceTypeName("Tags")]
        [OzA_Form("Tag",
        GroupBox = "Define custom tags",
        TabPage = "General",
        Type = typeof(OzGPC_Dictionary<string, string>),
        Description = "Add, Remove or modify tags of the message with custom value. The keys must be different.")]
        [OzA_Fork]
        public ConcurrentDictionary<string, string> Items { get; set; }

        #endregion Fields

        public OzRoutingModifier_ReplaceTag() 
        {
            Items = new ConcurrentDictionary<string, string>();
        }

        /// <summary>
        /// Lists every pair; for example {a:1} gives "Replace tags: Name:a Value:1; ".
        /// </summary>
        protected override string GetName()
        {
            StringBuilder message = new StringBuilder();
            foreach (var item in this.Items)
            {
                message.AppendFormat("Name:{0} Value:{1}; ", item.Key, item.Value);
            }
            return "Replace tags: " + message.ToString();
        }

        /// <summary>
        /// Writes every configured pair into the message tags. Any exception ends the loop, sets
        /// Drop and returns false; pairs written before the failure stay on the message.
        /// </summary>
        public override bool Process(OzMessage message, out OzRoutingModifier_ResultType result)
        {
           try
            { 
                foreach (var item in this.Items)
                {
                    message.Tags.AddTag(item.Key, item.Value);
                }
                result = OzRoutingModifier_ResultType.Accept;
                return true;
            }
            catch
            {
                result = OzRoutingModifier_ResultType.Drop;
                return false;
            }
        }

        /// <summary>
        /// Applies only when at least one pair is configured.
        /// </summary>
        public override bool ShouldApply()
        {
            return this.Items.Count != 0;
        }
    }

    [OzA_NiceTypeName("Message")]
    [OzA_Icon("OzPCI_MessageReplace.svg")]
    [OzA_FormHeader(DescriptionLabel = "You can replace the message text.")]
    [OzA_Description("You can replace the message text.")]
    [DataContract(Name = "OzRoutingModifier_ReplaceText", Namespace = "Ozeki")]
    public class OzRoutingModifier_ReplaceText : OzRoutingModifier
    {
        #region Fields

        /// <summary>
        /// Template for the new text, where the ${Content} placeholder stands for the original
        /// text.
        /// </summary>
        [DataMember]
        [OzA_Form("ReplaceContent",
        Label = "",
        GroupBox = "Replace message text",
        TabPage = "Modify",
        LabelPosition = OzA.LabelPosition.Before_middle_right,
        Type = typeof(OzGPC_TextArea),
        CSSStyle = "width: 400px; height: 100px;",
        Description = "Replace the message text to the following:",
        Below = "Use ${Content} to insert the original message into the new text")]
        public string ReplaceToText { get; set; }

        #endregion Fields

        #region Methods

        /// <summary>
        /// Every ${Content} occurrence in the template is replaced by the old text; for example,
        /// template "Fwd: ${Content}" on text "hi" yields "Fwd: hi". A template without the
        /// placeholder discards the old text entirely.
        /// </summary>
        public override bool Process(OzMessage message, out OzRoutingModifier_ResultType result)
        {
            message.Text = ReplaceToText.Replace("${Content}", message.Text);
            result = OzRoutingModifier_ResultType.Accept;
            return true;
        }

        protected override string GetName()
        {
            if (string.IsNullOrEmpty(ReplaceToText))
            {
                return "The message text is not going to be modified";
            }
            return "Replace text: " + this.ReplaceToText;
        }

        /// <summary>
        /// An empty or null template leaves the modifier inactive.
        /// </summary>
        public override bool ShouldApply()
        {
            return !string.IsNullOrEmpty(ReplaceToText);
        }

        #endregion Methods
    }

    [OzA_NiceTypeName("Recipient address")]
    [OzA_Icon("OzPCI_AddressModifier.svg")]
    [OzA_FormHeader(DescriptionLabel = "You can replace the message receiver address.")]
    [OzA_Description("You can replace the message receiver address.")]
    [DataContract(Name = "OzRoutingModifier_ReplaceTo", Namespace = "Ozeki")]
    public class OzRoutingModifier_ReplaceTo : OzRoutingModifier
    {
        #region Fields

        /// <summary>
        /// Holds either a literal recipient address or a slash-delimited pattern/replacement pair,
        /// as the form hint describes.
        /// </summary>
        [DataMember]
        [OzA_Form("ReplaceToAddress",
        Label = "To",
        GroupBox = "Replace the 'To' address",
        TabPage = "General",
        LabelPosition = OzA.LabelPosition.Before_middle_left,
        Type = typeof(OzGPC_TextBox),
        Popup = "By using slashes, you can use regular expressions to modify the address. The first part is the match pattern, the second part is the replace string.",
        Description = "Replace the message sender address to the following:",
        Below = "Examples:<BR>+4412345678 <b>Exact phone number</b><BR>/^(.*)/+36$1/ <b>Add prefix +36</b><BR>/^...(.*)/$1/ <b>Remove first 3 characters</b><BR>")]
        public string ReplaceToAddress { get; set; }

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Starts empty rather than null, so StartsWith in Process and the ShouldApply check have a
        /// string to work on.
        /// </summary>
        public OzRoutingModifier_ReplaceTo()
        {
            ReplaceToAddress = string.Empty;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// A leading slash selects pattern mode. The whole setting, for example /^(.*)/+36$1/, is
        /// passed with the current address to OzRoutingModifier_ReplaceFrom.RegexReplace, whose
        /// return value becomes the new address. Any other value replaces the address outright.
        /// </summary>
        public override bool Process(OzMessage message, out OzRoutingModifier_ResultType result)
        {
            if (ReplaceToAddress.StartsWith("/"))
            {
                message.ToAddress = OzRoutingModifier_ReplaceFrom.RegexReplace(message.ToAddress, ReplaceToAddress);
            }
            else
            {
                message.ToAddress = ReplaceToAddress;
            }
            result = OzRoutingModifier_ResultType.Accept;
            return true;
        }

        protected override string GetName()
        {
            if (string.IsNullOrEmpty(ReplaceToAddress))
            {
                return "The to address is not going to be modified";
            }
            return "Replace address: " + ReplaceToAddress;
        }

        /// <summary>
        /// An empty setting means the recipient is left alone.
        /// </summary>
        public override bool ShouldApply()
        {
            return !string.IsNullOrEmpty(ReplaceToAddress);
        }

        #endregion Methods
    }
}
