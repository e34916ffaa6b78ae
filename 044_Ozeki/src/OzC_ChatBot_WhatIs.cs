/*
 * A chat bot that answers "what is" questions by putting the user's text into a configurable
 * prompt template before it goes to the AI model. The first answer is sent at once. If HTML
 * formatting is on, a second request replays that exchange with the format prompt added, and the
 * HTML body of the new answer is sent as a fenced html block. PerformInitLoadedOrCreated fills in
 * the default prompts, and UpdatePrompt relies on SuperPrompt having been set there.
 */
using System;
using System.Runtime.Serialization;
using Ozeki.AI;
using Ozeki.Common;

namespace Ozeki
{
    public class OzC_ChatBot_WhatIs
    {
    }

    [OzA_NiceTypeName("AI What is Bot", ShortName = "What is")]
    [OzA_Icon( Icon )]
    [OzA_Description("The What is chat bot is an AI bot that is able to good definiation for terms and concepts. It offers a customizable prompt and an output format request.",
		DescriptionTitle = "Chat bots", Order = 15)]
	[DataContract(Name = "OzC_ChatBotAI_WhatIs", Namespace = "Ozeki")]
    public class OzC_ChatBotAI_WhatIs : OzC_ChatBotAI_WithAccount
    {
        public const string Icon = "OzIcon_social_media/027-unlock.svg";

        #region Settings in the Form

        /// <summary>
        /// Template for the request; UpdatePrompt replaces every {prompt} placeholder with the
        /// user's text.
        /// </summary>
        [DataMember]  // <- do not forget this if you create a new setting
        [OzA_Form("SuperPrompt", GroupBox = "Prompt", TabPage = "General", Order = 80, Type = typeof(OzGPC_TextArea_10Lines),
            Label = "Prompt", LabelPosition = OzA.LabelPosition.Above, Description = "Write the prompt that will create the response.")]
        public string SuperPrompt { get; set; }
        /// <summary>
        /// Built-in template, set in PerformInitLoadedOrCreated and copied into SuperPrompt for new
        /// bots or when the saved setting is empty.
        /// </summary>
        string defaultSuperPrompt;

		/// <summary>
		/// When true, Out_AndAddToChatHistory makes a second model call to reformat the answer as
		/// HTML; when false, only the first answer is sent.
		/// </summary>
		[DataMember]  // <- do not forget this if you create a new setting
		[OzA_Form("FormatAsHTML", GroupBox = "Format", TabPage = "AI", Order = 82, Type = typeof(OzGPC_CheckBox),
			Label = "", LabelPosition = OzA.LabelPosition.Above, After ="Format as HTML", Description = "You can format the response as HTML to make it available for webapge copy-paste.")]
		public bool FormatAsHTML { get; set; }

		[DataMember]  // <- do not forget this if you create a new setting
		[OzA_Form("FormatPrompt", GroupBox = "Format", TabPage = "AI", Order = 84, Type = typeof(OzGPC_TextArea_3Lines),
			Label = "Format prompt", LabelPosition = OzA.LabelPosition.Above, Description = "The format prompt will be executed after the response is generated.")]
		public string FormatPrompt { get; set; }
		string defaultFormatPrompt;

		#endregion


		#region Generation of the user prompt

		/// <summary>
		/// Example: template "Explain {prompt}." with "DNS" gives "Explain DNS."; all occurrences
		/// are replaced, including both in the default template.
		/// </summary>
		protected override string UpdatePrompt(string prompt)
        {
            return SuperPrompt.Replace("{prompt}", prompt);
        }

		#endregion


		#region Message out and chat history

		protected override void Out_AndAddToChatHistory(OzMessage msg)
        {
            //Send the first generated message
            base.Out(msg);


            // With formatting off, the answer already sent is the only output.
            if (!FormatAsHTML)
                return;

            // The text under this tag is passed through UpdatePrompt below to rebuild the user
            // turn of the first exchange.
            var originalResponse = msg.Tags.GetTag("OriginalMessage");

            var replyMessage = CreateReplyMessage(msg, originalResponse);

            // A fresh history rather than the bot's own: it replays a canned greeting, then the
            // first question and answer, then the format prompt as the last user turn, so the
            // model reformats the answer it just gave.
            var history = new OzChatHistory();
            history.AddMessage(OzChatAuthorRole.System, SystemPrompt);
            history.AddMessage(OzChatAuthorRole.User, "Hello");
            history.AddMessage(OzChatAuthorRole.Assistant, "How may I help you with your what is question?");
            history.AddMessage(OzChatAuthorRole.User, UpdatePrompt(originalResponse));
            history.AddMessage(OzChatAuthorRole.Assistant, msg.Text);
            history.AddMessage(OzChatAuthorRole.User, FormatPrompt);

            // On failure the error is logged and nothing more is sent; the unformatted answer has
            // already gone out.
            if (!AIModel.In(replyMessage, history, out var formattedMessage, out var errorMessage)) // <- Sending message.
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Model returned error: " + errorMessage);
                return;
            }

            msg = formattedMessage;

            // Only an answer that contains a body tag is trimmed and fenced; any other text is
            // sent as the model returned it.
            if (msg.Text.Contains("<body>"))
            {
                var formattedResponseText = msg.Text;
                // Example: "<html><body><p>Hi</p></body></html>" gives startIndex 6; skipping 6
                // more characters, the length of <body>, leaves "<p>Hi</p></body></html>", and
                // cutting at </body> leaves "<p>Hi</p>".
                var startIndex = formattedResponseText.IndexOf("<body>", StringComparison.InvariantCultureIgnoreCase);
                if (startIndex > -1)
                    formattedResponseText = formattedResponseText.Substring(startIndex + 6);

                var endIndex = formattedResponseText.IndexOf("</body>", StringComparison.InvariantCultureIgnoreCase);
                if (endIndex > -1)
                    formattedResponseText = formattedResponseText.Substring(0, endIndex);

                // Wraps the body in a markdown code fence tagged html.
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendLine("```html");
                sb.Append(formattedResponseText);
                sb.AppendLine("```");

                msg.Text = sb.ToString();
            }


            Out(msg);
        }

		#endregion


		#region Chat bot settings

		protected override bool UseTemperature(out float temperature)
        {
            // A fixed low temperature; returning true tells the base class to apply it.
            temperature = 0.3f;
            return true;
        }

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformInitLoadedOrCreated(createAction);

            PatienceMessage = "Please wait patiently. Your request to the question: **What is {prompt}?** is being generated. If you are not happy with the response simply ask again!";

			defaultSuperPrompt = "Create a 5000 word long webpage that explains {prompt}. Provided a basic template that includes a what is definition, bullet points for examples, a list of applications. The response to include: \r\n\r\n" +
				"- A clear and concise definition of {prompt} \r\n" +
				"- A detailed explanation of their applications and uses \r\n" +
				"- Additional resources or references for further reading\r\n" +
				"- Improved formatting and organization of the content\r\n" +
				"\r\n" +
				"provide a response that meets the above requirements.\r\n";

			defaultFormatPrompt = "Format the above as html body";

			// New bots always start from the default template; loaded bots keep their saved one
			// unless it is empty.
			if (createAction == OzCreateAction.Created)
            {
                SuperPrompt = defaultSuperPrompt;
			}

			if (string.IsNullOrEmpty(SuperPrompt))
			{
				SuperPrompt = defaultSuperPrompt;
			}

			// The format prompt falls back to its default for new and loaded bots alike, but only
			// when it is empty.
			if (string.IsNullOrEmpty(FormatPrompt))
			{
				FormatPrompt = defaultFormatPrompt;
			}
		}

        protected override bool UseChatHistory()
        {
            // Each question is handled without earlier turns; only the formatting step builds its
            // own history.
            return false;
        }

        protected override bool UsePatienceMessage()
        {
            return true;
        }

        protected override bool UseSystemPrompt()
        {
            return false; //SystemPrompt is not required because SuperPrompt is in place
        }

        protected override int GetMinPromptCharCount()
        {
            return 2;
        }
		#endregion
	}
}
