/*
 * Builds a lookup table from notification type to code, name, description and urgency, read once
 * from the attribute on each enum member, and wraps raised events in messages that pull their text
 * from that table. The attribute only holds data; the container's static constructor reads it by
 * reflection; each new message copies its entry and the time it was created. The table must be
 * complete before any message is built, which the static constructor ensures on first access.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ozeki.PBX
{
    /// <summary>
    /// Its constructor is internal, so only this assembly can create or apply the attribute. Each
    /// member of the notification type enum needs one, or building the lookup table fails.
    /// </summary>
    public class OzA_EventTypeAttribute : Attribute
    {
        public string EventCode { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public OzNotificationUrgency Urgency { get; private set; }

        /// <summary>
        /// Values are stored unchanged; null name or description is kept as null.
        /// </summary>
        internal OzA_EventTypeAttribute(string event_code, string name, string description, OzNotificationUrgency urgency)
        {
            EventCode = event_code;
            Name = name;
            Description = description;
            Urgency = urgency;
        }
    }

    public class OzNotificationMessage : EventArgs
    {
        /// <summary>
        /// Gets when the event had been occured.
        /// </summary>
        public DateTime EventOccured { get; private set; }

        public OzNotificationMessageType MessageType { get; private set; }

        /// <summary>
        /// Gets the name of the source of the event.
        /// </summary>
        public string SourceName { get; private set; }

        public string DetailedInformation { get; private set; }

        /// <summary>
        /// Additional data returned with the event in place of a message.
        /// </summary>
        public OzNotificationMessageTypeData NotificationMessageTypeData;

        /// <summary>
        /// Leaves the source name null and adds no text to the stored description.
        /// </summary>
        public OzNotificationMessage(OzNotificationMessageType type)
            : this(type, null, string.Empty) { }

        public OzNotificationMessage(OzNotificationMessageType type, string source_name)
            : this(type, source_name, string.Empty) { }

        public OzNotificationMessage(OzNotificationMessageType type, string source_name, string additional_description)
        {
            // The local clock time at construction, not the time the event began elsewhere.
            EventOccured = DateTime.Now;
            MessageType = type;
            SourceName = source_name;
            // If the type has no entry, TryGetValue leaves the field as a default struct whose
            // strings are null, and the next line then yields just the extra text.
            OzNotificationMessageTypeDataContainer.NotificationTypeDictionary.TryGetValue(type, out NotificationMessageTypeData);
            // Extra text is appended with no separator, so the description should end with its own
            // spacing or punctuation.
            DetailedInformation = NotificationMessageTypeData.EventDescription + additional_description;
        }

        public override string ToString()
        {
            // For example, event name "Restart", source "Line1" and detail "done" give "Restart
            // (Line1: done)".
            return string.Format("{0} ({1}: {2})", NotificationMessageTypeData.EventName, SourceName, DetailedInformation);
        }
    }

    /// <summary>
    /// A plain value copy of one attribute's data, so callers can read it without reflection.
    /// </summary>
    public struct OzNotificationMessageTypeData
    {
        public string EventCode;

        public string EventName;

        public string EventDescription;

        public OzNotificationUrgency EventUrgency;

        public override string ToString()
        {
            return EventDescription;
        }
    }

    /// <summary>
    /// The static table is filled once, when the type is first used, and is not changed after that
    /// in the code shown.
    /// </summary>
    public class OzNotificationMessageTypeDataContainer
    {
        public static Dictionary<OzNotificationMessageType, OzNotificationMessageTypeData> NotificationTypeDictionary;

        static OzNotificationMessageTypeDataContainer()
        {
            OzNotificationMessageType[] enumValues = ((OzNotificationMessageType[])Enum.GetValues(typeof(OzNotificationMessageType)));
            NotificationTypeDictionary = new Dictionary<OzNotificationMessageType, OzNotificationMessageTypeData>();
            for (int i = 0; i < enumValues.Length; i++)
            {
                // Reads the enum field by name, because the custom attribute sits on the field,
                // not on the value.
                FieldInfo enumField = typeof(OzNotificationMessageType).GetField(Enum.GetName(typeof(OzNotificationMessageType), enumValues[i]));
                // A member without the attribute gives null here, and the next statement then
                // throws, making the whole type unusable.
                OzA_EventTypeAttribute attr = ((OzA_EventTypeAttribute)Attribute.GetCustomAttribute(enumField, typeof(OzA_EventTypeAttribute)));
                // Add throws if two enum names share one value, since both map to the same key.
                NotificationTypeDictionary.Add
                (
                    enumValues[i],
                    new OzNotificationMessageTypeData
                    {
                        EventCode = attr.EventCode,
                        EventName = attr.Name,
                        EventDescription = attr.Description,
                        EventUrgency = attr.Urgency
                    }
                );
            }
        }
    }
}
