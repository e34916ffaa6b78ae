/*
 * Copies object graphs by reflection for forking, with clone as the core. It returns immutable
 * values unchanged and reuses any copy already made, tracked in a reference-keyed done map.
 * Managed items are forked through M.Fork, generic Dictionaries are rebuilt and arrays are cloned.
 * Any other object is shallow-cloned, and then each non-primitive field of its type and all its
 * base types is deep-copied. Both public entry points start a fresh done map, so shared references
 * are preserved only within a single call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// Deep copies of field values for forking managed items. Managed items are forked through
    /// their M, immutable values are shared, and anything else is copied member by member. An
    /// object reached twice in one copy is copied once, so cycles are kept.
    /// </summary>
    public static class OzFork
    {
        /// <summary>
        /// MemberwiseClone is protected on object, so it is reached by reflection to shallow-copy
        /// an object of any type.
        /// </summary>
        private static readonly MethodInfo _memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// A new Dictionary of the same type and comparer; keys are kept, values are deep-copied.
        /// </summary>
        public static object ForkGenericDictionary(object val)
        {
            return forkDictionary(val, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        public static object DeepClone(object val)
        {
            // The map compares keys by reference, so two equal but distinct objects get separate
            // copies, and a type's own Equals cannot merge them.
            return clone(val, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        private static object forkDictionary(object val, Dictionary<object, object> done)
        {
            if (val == null)
                return null;
            var type = val.GetType();
            var comparer = type.GetProperty("Comparer")?.GetValue(val);
            // The source's Comparer is passed to the new instance, so a case-insensitive
            // dictionary stays case-insensitive. Keys are shared, not cloned.
            var result = (IDictionary)Activator.CreateInstance(type, comparer);
            // Registered before the entries are copied, so a value that leads back to this
            // dictionary receives the new one instead of recursing without end.
            done[val] = result;
            foreach (DictionaryEntry entry in (IDictionary)val)
            {
                result[entry.Key] = clone(entry.Value, done);
            }
            return result;
        }

        private static object clone(object val, Dictionary<object, object> done)
        {
            if (val == null)
                return null;
            var type = val.GetType();
            if (type.IsPrimitive || type.IsEnum || val is string || val is decimal || val is DateTime
                || val is DateTimeOffset || val is TimeSpan || val is Guid || val is Type || val is Delegate
                || val is MemberInfo)
                return val;

            object copy;
            // Checked after the immutable test, so strings and boxed numbers are never stored in
            // the map.
            if (done.TryGetValue(val, out copy))
                return copy;

            if (val is OzManagedItem)
            {
                copy = (val as OzManagedItem).M.Fork();
                done[val] = copy;
                return copy;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                return forkDictionary(val, done);

            if (val is Array)
            {
                var source = (Array)val;
                var target = (Array)source.Clone();
                done[val] = target;
                // Clone already gives a full copy of a primitive-element array, so only
                // one-dimensional arrays of other element types are walked element by element.
                if (source.Rank == 1 && !type.GetElementType().IsPrimitive)
                {
                    for (int i = 0; i < target.Length; i++)
                        target.SetValue(clone(source.GetValue(i), done), i);
                }
                return target;
            }

            copy = _memberwiseClone.Invoke(val, null);
            done[val] = copy;
            // Climbs through the base types because DeclaredOnly returns only each level's own
            // fields, which is what reaches the private fields of base classes.
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // MemberwiseClone has already copied primitive and enum fields. Every other
                    // field, including strings and structs, goes through clone.
                    if (field.FieldType.IsPrimitive || field.FieldType.IsEnum)
                        continue;
                    field.SetValue(copy, clone(field.GetValue(val), done));
                }
            }
            return copy;
        }
    }
}
