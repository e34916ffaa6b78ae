/*
 * Routing modifier that replaces a message's text with the string returned by a user-written C#
 * formula. The formula body is kept in the serialized CodeEditor property and edited through
 * OzGPC_Formula. It is compiled and run afresh on every Process call via
 * OzCSharpCodeProvider_Formula.
 */
using System;
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [DataContract(Name = "OzPCI_Formula", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Formula")]
    [OzA_Description("You can write a C# algorithm to modify the message content.")]
    [OzA_FormHeader(DescriptionLabel = "You can write a C# algorithm to modify the message content.")]
    [OzA_Icon("OzIcon_manufacturing/025-blueprint.svg")]
    public class OzPCI_Formula : OzRoutingModifier
    {        
        /// <summary>
        /// The default returns the text unchanged, and ShouldApply treats it as a no-op so the
        /// modifier is skipped.
        /// </summary>
        const string DefaultValue = "return msg.Text;";

        [DataMember]
        [OzA_Form("Formula",
            Label = "",
            Type = typeof(OzGPC_Formula),
            TabPage = "General",
            LabelPosition = OzA.LabelPosition.Above,
            Description = "Write a C# algorithm to modify the message content:<br>" +
                          "-the return type of the function is always a <b>string<b>",
            GroupBox = "Formula")]
        public string CodeEditor { get; set; }

        protected override string GetName()
        {
            // Long formulas are cut for display, e.g. a 60-character formula shows "Formula: "
            // plus its first 50 characters and "...".
            if (CodeEditor.Length > 50)
                return "Formula: " + CodeEditor.Substring(0, 50) + "...";
            else
                return "Formula: " + CodeEditor;
        }

        public override bool ShouldApply()
        {
            return string.IsNullOrEmpty(CodeEditor) == false &&
                    CodeEditor != DefaultValue;
        }

        /// <summary>
        /// The formula runs on the message and its result becomes the message text; a compile or
        /// run error's message comes back in its place (see OzCSharpCodeCompiler.CompileAndRun).
        /// </summary>
        public override bool Process(OzMessage message, out OzRoutingModifier_ResultType result)
        {
            // The formula is compiled on every call; no compiled result is kept between messages.
            message.Text = new OzCSharpCodeProvider_Formula().CompileAndRun(message, CodeEditor);
            // The message is accepted and true is returned whatever text the formula produced.
            result = OzRoutingModifier_ResultType.Accept;
            return true;
        }

        public OzPCI_Formula()
        {
            // New instances start with the default, so ShouldApply stays false until the formula
            // is edited.
            CodeEditor = DefaultValue;
        }
    }
}
