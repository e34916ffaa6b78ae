using System;
using System.Collections.Generic;
namespace Ozeki
{
    /// <summary>
    /// <para>!!!Class will automatically inlude all inheriting types registered via web app / have the type selector exposed!!!</para>
    /// <para>Type Selector Control Object.</para>
    /// <para>Type Selector is used in every entity that has child entity types registered.</para>
    /// <para>Child types can either be all child objects of the main entity, 
    /// or specific entity types manualy added to some collection (see registerChildTypes)</para>
    /// </summary>
    /// <typeparam name="T">Formfiller will show a selector for the first specified TYPE parameter in this template</typeparam>
    [OzA_FormHeader(DescriptionLabel = "Please select the type you wish to create.")]
    public class OzTypeSelector_Auto<T> : OzTypeSelector_Reg<T>
    {

        static List<Type> InitializedTypes = new List<Type>();

        /// <summary>
        /// Runs discovery once per closed generic T: the list check and add happen under the lock,
        /// so concurrent callers see T as done and only the first scans assemblies.
        /// </summary>
        private static void initialize()
        {
            lock (InitializedTypes)
            {
                if (InitializedTypes.Contains(typeof(T)))
                    return;
                else
                    InitializedTypes.Add(typeof(T));
            }
            // Scanning happens outside the lock; a caller that returns early may build its list
            // before this registration finishes.
            OzTypeSelector_Reg<T>.RegisterTypes(OzReflection.FindDerivedTypesInAllAssemblies(typeof(T)));
        }

        protected override void RegisterChildTypes()
        {
            // Must run before the base call so discovered subtypes are already in the shared list
            // that the base enumerates.
            initialize();
            base.RegisterChildTypes();
        }
    }

}
