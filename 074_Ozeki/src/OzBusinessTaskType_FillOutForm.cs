/*
 * Task type for a form-filling step. It stores the name of a form designed in the form designer,
 * and CreateTask builds an OzBusinessTask_FillOutForm carrying that name, which the task later
 * looks up when it runs.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Fill out form", ShortName = "Form")]
    [OzA_Icon("OzIcon_business_and_people/007-bill.svg")]
    [OzA_Description("This is a step in a business procedure")]
    [DataContract(Namespace = "Ozeki", Name = "OzBusinessTaskType_FillOutForm")]
    public class OzBusinessTaskType_FillOutForm : OzBusinessTaskType
    {
        public Type DataType;
        #region FormName

        [OzA_List("FormName")]
        [OzA_Form("FormName", LabelPosition = OzA.LabelPosition.Before, TabPage = "General", GroupBox = "Form name", Description = "Design a form in the form designer and enter it's name.", Type = typeof(OzGPC_TextBox))]
        [DataMember]
        public string FormName { get; set; }
        #endregion
        public override OzBusinessTask CreateTask()
        {
            OzBusinessTask_FillOutForm t = new OzBusinessTask_FillOutForm();
            // Only FormName is copied to the new task.
            t.FormName = FormName;
            return t;
        }
        public override string ToString()
        {
            // Null while no form name has been entered; the Hint column shows this value.
            return FormName;
        }
    }
}
