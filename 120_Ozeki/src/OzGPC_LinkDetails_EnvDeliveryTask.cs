/*
 * A "View details" label whose click runs the client function LabelEnvelopeDeliveryTaskDetails
 * from the added script. The call passes 'taskviewer', the element id 'taskid', the task's ID and
 * the clicked element.
 */
using System.Collections.Generic;

namespace Ozeki
{
	public class OzGPC_LinkDetails_EnvDeliveryTask : OzGPC_Label
	{
		protected override List<OzHtmlHead> HeadElements()
		{
			List<OzHtmlHead> res = base.HeadElements();
			res.Add(new OzHtmlHead_CSS("EnvelopeDeliveryTaskDetails.css"));
			res.Add(new OzHtmlHead_Script("EnvelopeDeliveryTaskDetails.js"));
			return res;
		}

		public OzGPC_LinkDetails_EnvDeliveryTask(OzMessageDeliveryTask task) : base("View details")
		{
			AddClass("LabelEnvDeliveryTask");
			JS.Script.InitScript(OzScriptType.OnClick);
			string elementID = "taskid";
			// Stops the click from also reaching the elements that contain the label.
			JS.Script.OnClick.Function = new OzJSFunction($"LabelEnvelopeDeliveryTaskDetails('taskviewer', '{elementID}', '{task.ID}', this); ") { IsStopPropagation = true };
		}
	}
}
