/*
 * Defines a kind of business procedure: a trigger event name plus two lazily created item
 * managers, one for task types and one for conditions. Each manager is persisted in a folder keyed
 * by this type's ID. CreateBusinessProcedureInstance turns the stored task types into a new
 * procedure: it asks each task type for a task and stamps the task with the new procedure's ID.
 * GetTabs shows a configure tab followed by admin tabs for the conditions and tasks managers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Business procedure type")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a business procedure type")]
    [DataContract(Namespace = "Ozeki", Name = "OzBusinessProcedureType")]
    public class OzBusinessProcedureType : OzManagedItemWithName, IOzTabpageProvider, IOzConfigProvider
    {
        public Type T;
        #region TriggerEvent
        [OzA_List("TriggerEvent")]
        [OzA_Form("TriggerEvent", LabelPosition = OzA.LabelPosition.Before, TabPage = "General", GroupBox = "Trigger event", Description = "Please enter the name of the event that will trigger this proceudre.", Type = typeof(OzGPC_TextBox))]
        [DataMember]
        public string TriggerEvent { get; set; }
        #endregion
        #region TaskManager

        private OzItemManager _taskManager;
        public OzItemManager TaskManager
        {
            get
            {
                // Created on first read. The storage path includes ID as it is at that moment, so
                // ID must be set before TaskManager is first used, or tasks go to a different
                // folder.
                return _taskManager ?? (_taskManager = createTaskManager());
            }
        }
        private OzItemManager createTaskManager()
        {
            OzItemManager<OzBusinessTaskType> m = new OzItemManager<OzBusinessTaskType>();
            m.MakePersistent("AppData", "CRM", "BusinessProcedureTypes", "Tasks", ID, "task_");
            return m;
        }
        #endregion

        public OzBusinessProcedureType()
        {

        }
        public override string ToString()
        {
            return ID;
        }

        public OzBusinessProcedure CreateBusinessProcedureInstance()
        {
            OzBusinessProcedure p = new OzBusinessProcedure();
            // Tasks are added in the order the task manager returns its items. Each item is cast
            // to OzBusinessTaskType and must yield a non-null task, since a field is set on the
            // result at once.
            foreach (OzManagedItem item in TaskManager.GetItems())
            {
                OzBusinessTask t = (item as OzBusinessTaskType).CreateTask();
                // Links the task back to the procedure; OzBusinessTask_FillOutForm later uses this
                // ID as its sender address.
                t.BusinessProcedureID = p.ID;
                p.Tasks.Add(t);
            }
            return p;
        }

        #region ConditionManager

        private OzItemManager _conditionManager;
        public OzItemManager ConditionManager
        {
            get
            {
                // Same lazy pattern as TaskManager, using a Conditions folder and the cond_
                // prefix; here too, ID must be set before first use.
                return _conditionManager ?? (_conditionManager = createConditionsManager());
            }
        }
        private OzItemManager createConditionsManager()
        {
            OzItemManager<OzBusinessCondition> m = new OzItemManager<OzBusinessCondition>();
            m.MakePersistent("AppData", "CRM", "BusinessProcedureTypes", "Conditions", ID, "cond_");
            return m;
        }
        #endregion

        /// <summary>
        /// Returns the item itself, so the list column can render a details button bound to this
        /// row.
        /// </summary>
        [OzA_List("Details", Type = typeof(OzGPC_Button_Details), Order = 1000, SearchIgnore = true)]
        public OzManagedItem ButtonDetails => this;

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> l = new List<OzProvidedTabPage>();

            // The class implements IOzConfigProvider, so this test always passes here, and the
            // configure tab comes before Conditions and Tasks.
            if (this is IOzConfigProvider)
                l.Add(OzGPC_EntityDetails.createTab_Configure(this));

            l.Add(createTabConditions());
            l.Add(createTabTasks());

            return l;
        }
        protected OzProvidedTabPage createTabConditions()
        {
            // Reading ConditionManager here creates the manager if it does not exist yet; Admin()
            // then builds the control shown in the tab.
            OzGPC c = ConditionManager.Admin();
            return new OzProvidedTabPage("Conditions", c, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
        }
        protected OzProvidedTabPage createTabTasks()
        {
            OzGPC c = TaskManager.Admin();
            return new OzProvidedTabPage("Tasks", c, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
        }
    }
}
