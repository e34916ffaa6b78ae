/*
 * Before the base class registers child types, registers every type the reflection helper finds
 * deriving from T, running that search only once per T.
 */
using System;
using System.Collections.Generic;

namespace Ozeki {
    [OzA_FormHeader(DescriptionLabel = "Please select the type you wish to create.")]
    public class OzGPC_TypeSelector_Auto<T> : OzTypeSelector_Reg<T> {
        /// <summary>
        /// Static in a generic class, so each closed T has its own list, holding at most typeof(T).
        /// </summary>
        private static System.Collections.Generic.List<Type> InitializedTypes = new List<Type>();
        private static void initialize() {
            lock (InitializedTypes) {
                if (InitializedTypes.Contains(typeof(T))) {
                    return;
                }
                // T is recorded inside the lock before the scan, so later callers return at once.
                InitializedTypes.Add(typeof(T));
            }

            OzTypeSelector_Reg<T>.RegisterTypes(OzReflection.FindDerivedTypesInAllAssemblies(typeof(T), false));
        }

        protected override void RegisterChildTypes() {
            initialize();
            base.RegisterChildTypes();
        }
    }
}
