/*
 * Runnable form step. When executed, it serializes a fresh instance of the named user form into a
 * MANAGED_ITEM system command. The business hub then sends this back to the sender of the message
 * held in the task's context, with the procedure's ID as the sender address. After sending, the
 * mode returned by the base DoExecute is used.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Fill out form", ShortName = "Form")]
    [OzA_Icon("OzIcon_business_and_people/007-bill.svg")]
    [OzA_Description("This is a step in a business procedure")]
    [DataContract(Namespace = "Ozeki", Name = "OzBusinessTask_FillOutForm")]
    public class OzBusinessTask_FillOutForm : OzBusinessTask
    {
        public Type DataType;
        #region FormName

        [OzA_List("FormName")]
        [OzA_Form("FormName", LabelPosition = OzA.LabelPosition.Before, TabPage = "General", GroupBox = "Form name", Description = "Design a form in the form designer and enter it's name here.", Type = typeof(OzGPC_TextBox))]
        [DataMember]
        public string FormName { get; set; }

        #endregion

        protected override OzTaskExecutionMode DoExecute()
        {
            // Context must be an OzContext_Message; otherwise ctx is null and reading ctx.Message
            // below throws.
            OzContext_Message ctx = Context as OzContext_Message;
            OzMessage m = createManagedItemMessage();
            m.FromConnection = OzBusinessHub.Instance.ID;
            m.FromAddress = BusinessProcedureID;
            // Copying the incoming message's From fields into the To fields addresses the reply to
            // its sender.
            m.ToConnection = ctx.Message.FromConnection;
            m.ToAddress = ctx.Message.FromAddress;
            OzBusinessHub.Instance.Msg.Out(m);
            return base.DoExecute();
        }
        private OzMessage createManagedItemMessage()
        {
            // CreateUserFormObjectInstance looks up the form by FormName. The object is wrapped by
            // Serialize_Env and carried in the CONTENT parameter, and the message text is the
            // command's string form.
            string e = OzSerialize.Serialize_Env(OzUserFormManager.Instance.CreateUserFormObjectInstance(FormName));
            OzMessageSystem ms = new OzMessageSystem();
            ms.Command = "MANAGED_ITEM";
            ms.Params.TryAdd("CONTENT", e);
            OzMessage m = new OzMessage();
            m.Text = ms.ToString();
            return m;
        }

        public override string ToString()
        {
            return FormName;
        }
    }
}
