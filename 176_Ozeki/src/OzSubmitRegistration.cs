using System;

namespace Ozeki
{
    /// <summary>
    /// A submitted message waiting for its delivery report: the connection it went out on, the
    /// task, the submit reference the network gave it and the reference its sender knows it by.
    /// </summary>
    public class OzSubmitRegistration
    {
        public string SubmitReference { get; set; }
        public string PreferredReference { get; set; }
        public OzC Connection { get; set; }
        public OzMessageDeliveryTask Task { get; set; }
        public DateTime CreateDate { get; set; }

        public OzSubmitRegistration(OzC connection, OzMessageDeliveryTask task, string submitReference, string preferredReference)
        {
            Connection = connection;
            Task = task;
            SubmitReference = submitReference;
            PreferredReference = preferredReference;
            CreateDate = OzDateTime.Now;
        }
    }
}
