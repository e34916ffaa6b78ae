/*
 * Describes the data contract and form for a user's two security questions and their answers, used
 * for forgotten password recovery. Each question is chosen in a combo box and each answer is typed
 * into a text box. The Order values 1 to 4 place the controls as question 1, answer 1, question 2,
 * answer 2. Each pair shares its own group box on the General tab. All four members are data
 * members, so they are serialized together, and each carries OzValidator_NotEmpty.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Security questions")]
    [OzA_Icon("passw_change_top_menu.svg")]
    [OzA_FormHeader(
        DescriptionTitle = "Security questions",
        DescriptionLabel = "Please setup your security questoins. These questions make forgotten password recovery possible."
        )]
    [DataContract(Name = "OzSecurityQuestions", Namespace = "Ozeki")]
    public class OzSecurityQuestions
    {
        /// <summary>
        /// InitParameters are handed to OzGPC_ComboBox as given: an identifier string, the "-
        /// Please select -" entry and the twenty questions offered. The two combo lists have no
        /// entry in common, so picking one question from each always yields two different
        /// questions.
        /// </summary>
        [DataMember]
        [OzA_Form("Question1",
            Label = "Security question 1",
            LabelPosition = OzA.LabelPosition.Before,
            TabPage = "General",
            GroupBox = "Security question 1",
            Order = 1,
            Description = "Please select your first security question and provide your answer.",
            Type = typeof(OzGPC_ComboBox),
            InitParameters = new object[]
            {
                "ComboQuestion1",
                "- Please select -",
                new string[]
                {
                    "In which city did your parents meet?",
                    "What city were you born in?",
                    "What is the name of your first/current/favourite pet?",
                    "What is your mother's maiden name?",
                    "In which city was your mother born in?",
                    "What was the make of your first car?",
                    "What was your favorite food as a child?",
                    "Where did you meet your spouse?",
                    "In which city did you have your first kiss?",
                    "What is the first name of the boy or girl that you first kissed?",
                    "What is the name of a college you applied to but didn’t attend?",
                    "What was the name of your first stuffed animal?",
                    "What is the coolest landmark you have ever visited?",
                    "What was your first phone number? (e.g. +36201234567)",
                    "What is the nickname of your favourite cusin?",
                    "When is your favourite sea animal?",
                    "What is the most distant city you have ever visited?",
                    "When you were young what did you want to be when you grew up?",
                    "What is the name of the city you first visited with an airplane?",
                    "What was the name of your first manager at your first job?"
                }
            })]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public string Question1 { get; set; }
        /// <summary>
        /// Answer for Question1. Order 2 places it directly after the first question in the same
        /// group box. The CSS stretches the text box to full width with a larger font, like the
        /// other inputs on this form.
        /// </summary>
        [DataMember]
        [OzA_Form("Answer1",
            Type = typeof(OzGPC_TextBox),
            Label = "Answer 1",
            TabPage = "General",
            GroupBox = "Security question 1",
            Order = 2,
            LabelPosition = OzA.LabelPosition.Before,
            CSSStyle = "width: 100%; font-size:21px"
            )]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public string Answer1 { get; set; }

        /// <summary>
        /// Uses the same layout as Question1, with its own identifier and a second list of twenty
        /// questions. Order 3 starts the second group box after the first answer.
        /// </summary>
        [DataMember]
        [OzA_Form("Question2",
            Label = "Security question 2",
            LabelPosition = OzA.LabelPosition.Before,
            TabPage = "General",
            GroupBox = "Security question 2",
            Order = 3,
            Description = "Please select your second security question and provide your answer.",
            Type = typeof(OzGPC_ComboBox),
            InitParameters = new object[]
            {
                "ComboQuestion2",
                "- Please select -",
                new string[]
                {
                    "What is the name of your grandmother's dog?",
                    "What was your childhood nickname?",
                    "What is the name of your favorite childhood friend?",
                    "What street did you live on in first grade?",
                    "What is your oldest sibling’s birthday month and year? (e.g., January 1900)",
                    "What is the middle name of your youngest child?",
                    "What is your oldest sibling’s middle name?",
                    "What was your childhood phone number including area code? (e.g. +36201234567)",
                    "What is your favourite cusin's phone number? (e.g. +36201234567)",
                    "What is your oldest cousin’s first and last name?",
                    "In what city or town was your first job?",
                    "What is the name of the place your wedding reception was held?",
                    "Where were you when you first heard about 9/11?",
                    "What is the name of the road you grew up on?",
                    "What is the name of your favourite teacher?",
                    "What it the name of the person who first betrayed you?",
                    "What was the first concert you attended?",
                    "In what city and country do you want to retire?",
                    "What time of the day was your first child born? (hh:mm)",
                    "What time of the day were you born? (hh:mm)"
                }
            })]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public string Question2 { get; set; }
        /// <summary>
        /// Answer for Question2, placed last on the form at Order 4. Like Answer1, it must not be
        /// empty.
        /// </summary>
        [DataMember]
        [OzA_Form("Answer2",
        Type = typeof(OzGPC_TextBox),
        Label = "Answer 2",
        TabPage = "General",
        GroupBox = "Security question 2",
        Order = 4,
        LabelPosition = OzA.LabelPosition.Before,
        CSSStyle = "width: 100%; font-size:21px"
        )]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public string Answer2 { get; set; }
    }
}
