/*
 * Builds an Open button that, on click, calls clientAction for the task viewer with the task's ID
 * as the taskid parameter, and stops the click from propagating.
 */
namespace Ozeki
{
    public class OzGPC_ButtonDetails_EnvDeliveryTask : OzGPC_Button
    {
        public const string Task_ID = "taskid";

        public OzGPC_ButtonDetails_EnvDeliveryTask(OzMessageDeliveryTask task)
            : base("Open")
        {
            this.JS.Script.OnClick.Function = new OzJSFunction(
                "clientAction('taskviewer','ca=OnClick&" + Task_ID + "=" + task.ID + "')")
            {
                IsStopPropagation = true
            };
        }
    }
}
