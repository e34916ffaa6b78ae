using System;

namespace Ozeki
{
    /// <summary>
    /// One open window of an application in a session, shown as a button in the task bar. The URL
    /// tells apart the windows of a multi-instance app.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("Application instance")]
    public class OzApplicationInstance : OzManagedItemWithName
    {
        [NonSerialized]
        public OzApp ExecutingApp;

        public string Icon { get; set; }

        public string SessionID { get; set; }

        public string URL { get; set; }

        /// <summary>
        /// Short text shown with the task, e.g. the number of new messages.
        /// </summary>
        public string Message { get; set; }

        public virtual OzApplicationInstanceType InstanceType
        {
            get { return OzApplicationInstanceType.Default; }
        }
    }
}
