/*
 * Task type that holds the text of a thank-you message, edited in a ten-line text area. It does
 * not override CreateTask.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Say thank you", ShortName = "Thanks")]
    [OzA_Icon("OzIcon_business_and_people/054-like-2.svg")]
    [OzA_Description("This is a step in a business procedure")]
    [DataContract(Namespace = "Ozeki", Name = "OzBusinessTaskType_SayThankYou")]
    public class OzBusinessTaskType_SayThankYou : OzBusinessTaskType
    {
        #region ThankYouText
        [OzA_List("ThankYouText")]
        [OzA_Form("ThankYouText", LabelPosition = OzA.LabelPosition.Before, TabPage = "General", GroupBox = "Text", Description = "Enter the text of the thank you message.", Type = typeof(OzGPC_TextArea_10Lines))]
        [DataMember]
        public string ThankYouText { get; set; }

        #endregion
        public override string ToString()
        {
            // Passes the text and a limit of 200 to GetFrontWithDots, so the Hint list column
            // shows a shortened form instead of the whole message.
            return CyneTraStrings.GetFrontWithDots(ThankYouText, 200);
        }
    }
}
