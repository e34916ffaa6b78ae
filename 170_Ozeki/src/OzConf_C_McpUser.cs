/*
 * Holds the per-user MCP settings shown on the Advanced tab: client instructions, on/off switches
 * for the Send SMS and List incomings tools, and the description texts those tools publish.
 * OzMcpServerTool_SendSms and OzMcpServerTool_ListIncomings read the description texts whenever
 * they build their tool descriptions. InitLoadedOrCreated2 enables both tools only for newly
 * created configs. It fills any empty description with a default text for both new and loaded
 * configs, so a stored blank value is replaced every time initialization runs.
 */
using Ozeki.Media;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Each DataMember property takes part in data contract serialization of this configuration.
    /// </summary>
    [DataContract(Name = "OzConf_C_McpUser", Namespace = "Ozeki")]
    class OzConf_C_McpUser : OzConf_C
    {
        //IMPL/ O_Advanced ////////////////////////////////////////

        [DataMember]
        [OzA_Form("Instructions", Label = "Instructions", LabelPosition = OzA.LabelPosition.Above, Description = "Optional instructions for the client.",
            Type = typeof(OzGPC_TextArea), Popup = "This can be used by clients to improve the LLM's understanding of available tools, resources, etc. It can be thought of like a \"hint\" to the model. For example, this information MAY be added to the system prompt.",
            TabPage = "Advanced", GroupBox = "Instructions", GroupBoxHidden = true)]
        public string Instructions { get; set; }

        /// <summary>
        /// True by default only for newly created configs; a loaded config keeps its stored value.
        /// </summary>
        [DataMember]
        [OzA_Form("IsToolSendSmsEnabled", Label = "", LabelPosition = OzA.LabelPosition.Above, After = "<b>Enable Send SMS tool</b>", Description = "Whether the Send SMS tool is enabled or not.", Popup = "If enabled, the tool will be included in the list of available tools that the LLM can choose to use.",
            TabPage = "Advanced", GroupBox = "Tool description / Send SMS")]
        public bool IsToolSendSmsEnabled { get; set; }

        /// <summary>
        /// Becomes the Description of the send_sms tool. The NotEmpty validator rejects blank form
        /// input, and initialization refills it if it is empty.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("ToolDescSendSms", Label = "Tool description", LabelPosition = OzA.LabelPosition.Above, Description = "Description for the parameters of the Send SMS tool.", Popup = "These descriptions are included in the tool's input schema and help clients understand what values should be provided when using this tool.",
            Type = typeof(OzGPC_TextArea), TabPage = "Advanced", GroupBox = "Tool description / Send SMS", GroupBoxHidden = true)]
        public string ToolDescSendSms { get; set; }

        /// <summary>
        /// JSON-encoded and inserted as the description of the to_phone_number property in the
        /// send_sms input schema.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("ToolParamDescSendSmsToPhoneNumber", Label = "to_phone_number param description", LabelPosition = OzA.LabelPosition.Above,
            Type = typeof(OzGPC_TextArea), TabPage = "Advanced", GroupBox = "Tool description / Send SMS", GroupBoxHidden = true)]
        public string ToolParamDescSendSmsToPhoneNumber { get; set; }

        /// <summary>
        /// JSON-encoded and inserted as the description of the sms_text property in the send_sms
        /// input schema.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("ToolParamDescSendSmsSmsText", Label = "sms_text param description", LabelPosition = OzA.LabelPosition.Above,
            Type = typeof(OzGPC_TextArea), TabPage = "Advanced", GroupBox = "Tool description / Send SMS")]
        public string ToolParamDescSendSmsSmsText { get; set; }

        /// <summary>
        /// True by default only for newly created configs; a loaded config keeps its stored value,
        /// even when that value is false.
        /// </summary>
        [DataMember]
        [OzA_Form("IsToolListIncomingsEnabled", Label = "", LabelPosition = OzA.LabelPosition.Above, After = "<b>Enable List incomings tool</b>", Description = "Whether the List incomings tool is enabled or not.", Popup = "If enabled, the tool will be included in the list of available tools that the LLM can choose to use.",
            TabPage = "Advanced", GroupBox = "Tool description / List incomings")]
        public bool IsToolListIncomingsEnabled { get; set; }

        /// <summary>
        /// Becomes the Description of the list_incomings tool.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("ToolDescListIncomings", Label = "Tool description", LabelPosition = OzA.LabelPosition.Above, Description = "Description for the parameters of the List incomings tool.", Popup = "These descriptions are included in the tool's input schema and help clients understand what values should be provided when using this tool.",
            Type = typeof(OzGPC_TextArea), TabPage = "Advanced", GroupBox = "Tool description / List incomings", GroupBoxHidden = true)]
        public string ToolDescListIncomings { get; set; }

        //IMPL/ OzManagedItem /////////////////////////////////////////////////

        protected override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            // Base initialization runs before the defaults below are applied.
            base.InitLoadedOrCreated2(createAction);

            // Only a freshly created config enables both tools; a loaded config keeps its stored
            // flags.
            if (createAction == OzCreateAction.Created)
            {
                IsToolSendSmsEnabled = true;
                IsToolListIncomingsEnabled = true;
            }

            // This check runs for created and loaded configs alike, so a null or empty text gets
            // the default.
            if (string.IsNullOrEmpty(ToolDescSendSms))
            {
                ToolDescSendSms = "Sends an SMS message to a specified phone number.";
            }

            // Default hint for to_phone_number, used when the stored text is null or empty.
            if (string.IsNullOrEmpty(ToolParamDescSendSmsToPhoneNumber))
            {
                ToolParamDescSendSmsToPhoneNumber = "The phone number the SMS should be sent to in international format starting with a plus sign followed by the country code. For example +36201234567";
            }

            // Default hint for sms_text, used when the stored text is null or empty.
            if (string.IsNullOrEmpty(ToolParamDescSendSmsSmsText))
            {
                ToolParamDescSendSmsSmsText = "The text of the sms messages to be sent. The maximum length is 160 characters";
            }

            // Default description for list_incomings, used when the stored text is null or empty.
            if (string.IsNullOrEmpty(ToolDescListIncomings))
            {
                ToolDescListIncomings = "Lists incoming SMS messages.";
            }
        }
    }
}
