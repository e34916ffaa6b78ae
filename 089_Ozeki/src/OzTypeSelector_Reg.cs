using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace Ozeki
{
    /// <summary>
    /// <para>Type Selector Control Object.</para>
    /// <para>Type Selector is used in every entity that has child entity types registered.</para>
    /// <para>Child types can either be all child objects of the main entity, 
    /// or specific entity types manualy added to some collection (see registerChildTypes)</para>
    /// </summary>
    /// <para>!!!Prefill class will automatically inlude all registered types in derived assembly!!!</para>
    /// <typeparam name="T">Prefill will show a selector for the first specified TYPE parameter in this template</typeparam>
    [OzA_FormHeader(DescriptionLabel = "Please select the type you wish to create.")]
    public class OzTypeSelector_Reg<T> : OzTypeSelectorWithIcon
    {
        /// <summary>
        /// Add all types located under T to this selector
        ///
        /// !!!Override this method in child classes to add your own registered type list!!!
        /// </summary>
        protected override void RegisterChildTypes()
        {
            // The list is shared by every selector for the same T, so it is read under its own
            // lock.
            var klist = GetRegisteredTypeList();
            if (klist == null) return;
            lock (klist)
            {
                int order = 0;
                foreach (var type in klist
                    .OrderBy(type =>
                    {
                        var y = type.GetCustomAttribute(typeof(OzA_Description), false) as OzA_Description;
                        if (y == null) return order++;
                        return order++ + y.Order;
                    })
                    )
                {
                    RegisterChildEntityType(type);
                }
            }
            base.RegisterChildTypes();
        }

        /// <summary>
        /// Reorders only when at least one type has a non-zero Order; otherwise the base ordering
        /// is kept unchanged.
        /// </summary>
        public override List<Type> OrderTypeList(List<Type> typeList)
        {
            var anyOrderDefined = false;
            foreach (var type in typeList)
            {
                var description = OzEntityDescription.Create(type).Attribute<OzA_Description>();
                if (description == null) continue;
                if (description.Order == 0) continue;
                anyOrderDefined = true;
                break;
            }
            if (!anyOrderDefined)
                return base.OrderTypeList(typeList);
            // Types without a description sort as Order 0; OrderBy is stable, so ties keep their
            // incoming order.
            return typeList.OrderBy(x =>
            {
                OzA_Description description = OzEntityDescription.Create(x).Attribute<OzA_Description>();
                if (description == null)
                    return 0;
                return description.Order;
            }).ToList();
        }

        public static ConcurrentDictionary<Type, List<Type>> RegisteredTypes = new ConcurrentDictionary<Type, List<Type>>();

        /// <summary>
        /// Create main typeselector list for T (the host class) if it doesn't exist yet
        /// </summary>
        public static List<Type> GetRegisteredTypeList()
        {
            // Check-then-add can race; a failed TryAdd only means another thread added T first,
            // yet here it is logged as an error and null is returned.
            if (!RegisteredTypes.ContainsKey(typeof(T)))
                if (!RegisteredTypes.TryAdd(typeof(T), new List<Type>()))
                {
                    OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Error, "Could not register type in system: " + typeof(T).ToString());
                    return null;
                }

            List<Type> klist;
            // The caller gets the shared list itself, not a copy, and must lock it before reading
            // or writing.
            RegisteredTypes.TryGetValue(typeof(T), out klist);
            return klist;
        }

        /// <summary>
        /// Replaces a type that has its own selector: dropped when that selector has no types,
        /// collapsed to its only atomic type when it has one, and otherwise either kept or replaced
        /// by its first selectable type depending on the priority flag.
        /// </summary>
        protected override List<Type> GetFilteredTypeList(List<Type> tlist)
        {
            var newlist = new List<Type>();
            foreach (var type in tlist)
            {
                var desc = OzEntityDescription.Create(type);
                var typeSelector = desc.TypeSelector;
                if (typeSelector == null)
                {
                    newlist.Add(type);
                    continue;
                }
                // A null instance drops the type from the list.
                var ts = OzTypeSelector.CreateNewTypeSelectorInstance(desc.TypeSelector);
                if (ts == null) continue;

                int count = ts.GetRegisteredTypeCount();
                if (count == 0) continue;
                if (count == 1)
                {
                    newlist.Add(ts.GetFirstAtomicType());
                    continue;
                }
                ts.GetFirstSelectableType(out var selT, out var priority);
                if (priority)
                    newlist.Add(type);
                else
                    newlist.Add(selT);
            }
            return newlist;
        }

        /// <summary>
        /// Simple method used to select one type instead of a whole list
        /// </summary>
        /// <param name="t">type to be registered</param>
        public static void RegisterType(Type t)
        {
            if (t == null) return;
            RegisterTypes(new[] { t });
        }

        /// <summary>
        /// Register all contained types on this assembly
        /// </summary>
        public static void RegisterTypes(Type[] ts)
        {
            var klist = GetRegisteredTypeList();
            if (klist == null) return;

            lock (klist)
                foreach (var t in ts)
                {
                    if (klist.Contains(t)) continue;
                    klist.Add(t);
                }
        }

        public static void UnregisterType(Type t)
        {
            var klist = GetRegisteredTypeList();
            if (klist == null) return;

            lock (klist)
            {
                if (!klist.Contains(t))
                    return;
                klist.Remove(t);
            }
        }


    }

}
