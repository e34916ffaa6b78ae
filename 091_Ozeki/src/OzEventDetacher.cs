/*
 * Strips event subscribers from an object by reflection. Get keeps one detacher per type in a
 * static cache. The detacher lazily collects the backing fields of the type's events, then reads
 * each field to find the attached delegates and removes them through the event's remove accessor.
 * Static backing fields are treated as keys into the EventHandlerList returned by the type's
 * get_Events method, as used by component-style classes. Failures on one field or delegate are
 * swallowed so that the rest are still processed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Ozeki
{
    public class OzEventDetacher
    {
        /// <summary>
        /// IgnoreCase lets the later name lookups match event and field names without regard to
        /// case.
        /// </summary>
        const BindingFlags AllBindings = BindingFlags.IgnoreCase |
            BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public |
            BindingFlags.NonPublic;

        private Type _type;

        #region Singleton

        private static ConcurrentDictionary<Type, OzEventDetacher> EntityDescriptionCache = new ConcurrentDictionary<Type, OzEventDetacher>();

        private readonly object _sync;
        private OzEventDetacher(Type t)
        {
            _type = t;
            _sync = new object();
        }

        /// <summary>
        /// The lock-free read serves cached types. A miss creates a detacher under the lock, and if
        /// TryAdd loses a race the stored instance is returned instead.
        /// </summary>
        public static OzEventDetacher Get(Type t)
        {
            OzEventDetacher ed;
            if (EntityDescriptionCache.TryGetValue(t, out ed))
                return ed;

            lock (EntityDescriptionCache)
            {
                ed = new OzEventDetacher(t);
                if (EntityDescriptionCache.TryAdd(t, ed))
                    return ed;

                if (EntityDescriptionCache.TryGetValue(t, out ed))
                    return ed;

                return null;
            }
        }
        #endregion

        private List<FieldInfo> _dicEventFieldInfos;
        /// <summary>
        /// Returns the cached list once it has been built, and otherwise builds it while holding
        /// _sync.
        /// </summary>
        public List<FieldInfo> GetTypeEventFields
        {
            get
            {
                lock (_sync)
                {
                    if (_dicEventFieldInfos != null)
                        return _dicEventFieldInfos;
                    else
                        return BuildEventFields();
                }
            }
        }

        private readonly object _dicEventFieldInfosLock = new object();
        private List<FieldInfo> BuildEventFields()
        {
            lock (_dicEventFieldInfosLock)
            {
                if (_dicEventFieldInfos != null)
                    return _dicEventFieldInfos;

                _dicEventFieldInfos = new List<FieldInfo>();
                FieldInfo fieldInfo = null;
                foreach (EventInfo eventInfo in _type.GetEvents(AllBindings))
                {
                    // A field-like event has a hidden field with the event's own name. Events with
                    // custom accessors have no such field and are skipped. The lookup runs on
                    // DeclaringType so that private fields behind inherited events are found.
                    fieldInfo = eventInfo.DeclaringType.GetField(eventInfo.Name, AllBindings);

                    if (fieldInfo != null)
                        _dicEventFieldInfos.Add(fieldInfo);
                }
                return _dicEventFieldInfos;
            }
        }

        EventHandlerList GetStaticEventHandlerList(object obj)
        {
            // Calls the getter of an Events property. Without one, an empty list is returned, its
            // lookups give null, and those fields are skipped.
            var propInfo = _type.GetMethod("get_Events", AllBindings);
            if (propInfo != null)
                return (EventHandlerList)propInfo.Invoke(obj, new object[] { });

            return new EventHandlerList();
        }

        /// <summary>
        /// Removes all events from object.
        /// </summary>
        /// <param name="obj"></param>
        public void DetachEvents(object obj)
        {
            // An empty name with no subscriber list means every event field is cleared.
            DetachEvents(obj, string.Empty);
        }

        private void DetachEvents(object obj, string EventName, Delegate subcriber)
        {
            DetachEvents(obj, EventName, new Delegate[] { subcriber });
        }



        /// <summary>
        /// Removes targeted events from object. 
        /// If you want to remove all events from the object then target event must be 'string.empty' and subsciber must be null.
        /// </summary>
        private void DetachEvents(object obj, string EventName, Delegate[] subcribers = null)
        {
            if (obj == null)
                return;

            List<FieldInfo> lstFields = GetTypeEventFields;
            EventHandlerList staticEventHandlerList = null;

            foreach (FieldInfo item in lstFields)
            {
                try
                {
                    // Names are compared case-insensitively against the backing field's name.
                    if (EventName != string.Empty && string.Compare(EventName, item.Name, true) != 0)
                        continue;

                    if (subcribers != null)
                    {
                        detachDelegates(item, obj, subcribers);
                    }
                    else if (item.IsStatic)
                    {
                        // Fetched once per call and only when a static field is met, since every
                        // static key is looked up in the same list.
                        if (staticEventHandlerList == null)
                            staticEventHandlerList = GetStaticEventHandlerList(obj);

                        // For static fields, the field's value is the key, not the delegate
                        // itself.
                        object eventKey = item.GetValue(obj);
                        Delegate eventDelegate = staticEventHandlerList[eventKey];
                        if (eventDelegate == null)
                            continue;

                        detachDelegates(item, obj, eventDelegate.GetInvocationList());
                    }
                    else
                    {
                        // For instance fields, the value is the multicast delegate, and each entry
                        // of its invocation list is removed separately.
                        object eventDelegate = item.GetValue(obj);
                        if (eventDelegate == null)
                            continue;

                        Delegate del = eventDelegate as Delegate;
                        detachDelegates(item, obj, del.GetInvocationList());
                    }
                }
                catch
                {
                    /* Continue for loop */
                }
            }
        }

        private void detachDelegates(FieldInfo fi, object obj, Delegate[] dels)
        {
            // The event is found again by the field's name so that the removal goes through its
            // remove accessor rather than the field itself.
            EventInfo ei = _type.GetEvent(fi.Name, AllBindings);

            if (ei == null)
                return;

            if (dels == null)
                return;

            foreach (Delegate del in dels)
            {
                try
                {
                    ei.RemoveEventHandler(obj, del);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Removes all the events from the object
        /// </summary>
        /// <param name="obj"></param>
        public static void DetachAllEvents(object obj)
        {
            if (obj == null)
                return;

            // Uses the detacher cached for the object's runtime type, so events declared on that
            // type and its bases are covered.
            OzEventDetacher.Get(obj.GetType()).DetachEvents(obj);
        }
    }
}
