/*
 * Business event record: a named, timestamped item with a type ID, a sender, a context and a data
 * string. The event manager persists these records and the hub receives them. The hub starts every
 * procedure type whose trigger matches the event Name.
 */
using System;
using System.Runtime.Serialization;

using Ozeki.Core;
using Ozeki.Token;

namespace Ozeki
{
    [OzA_NiceTypeName("Business event")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a business event, that can potentially start a procedure")]
    [DataContract(Name = "OzBusinessEvent", Namespace = "Ozeki")]
	[OzA_ListHeader(RowClickBehaviour = OzEnum_RowClickBehaviour.Preview)]
	
    public class OzBusinessEvent : OzManagedItemWithVisibleName
    {
        [DataMember]
        [OzA_List("Created")]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        public DateTime CreateDate { get; set; }

        [DataMember]
        [OzA_List("Type")]
        public string TypeID { get; set; }

        [DataMember]
        [OzA_List("Context")]
        public OzContext Context;
        
        [DataMember]
        [OzA_List("Sender")]
        public string Sender { get; set; }

        [DataMember]
        public OzBusinessEventResponseMode BusinessEventResponseMode;
        
        [DataMember]
        public string Data;

        OzItemManager<OzManagedItem> Subscribers;

        /// <summary>
        /// Returns the event itself, so the list column renders it through the resubmit button,
        /// whose constructor takes this event.
        /// </summary>
        [OzA_List("Sender", Type = typeof(OzGPC_ButtonBusinessEventLauncher))]
        public OzBusinessEvent Relaunch
        {
            get { return this; }
        }

        public OzBusinessEvent()
        {
            CreateDate = OzDateTime.Now;
            BusinessEventResponseMode = OzBusinessEventResponseMode.None;
        }

        /// <summary>
        /// Each overload chains down to the parameterless constructor, so every overload sets
        /// CreateDate and the None response mode first.
        /// </summary>
        public OzBusinessEvent(string typeid, string uniquename) : this()
        {
            // Name is the value the hub compares with the TriggerEvent of each procedure type.
            Name = uniquename;
            TypeID = typeid;
        }

        public OzBusinessEvent(string typeid, string uniquename, string data) : this(typeid, uniquename)
        {
            Data = data;
        }

        public OzBusinessEvent(string sender, string typeid, string uniquename, string data) : this(typeid, uniquename, data)
        {
            Sender = sender;
        }

        public void Subscribe(IOzBusinessEventHandler subscriber)
        {
        }

        public void UnSubscribe(IOzBusinessEventHandler subscriber)
        {

        }
    }
}
