/*
 * Versioned description of a business procedure: a trigger, a list of conditions and a task to
 * run. Its ID is built the same way as the entity description's.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ozeki.Core;

namespace Ozeki
{
    [OzA_NiceTypeName("Business procedure description")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a business procedure description")]
    [DataContract(Name = "OzBusinessProcedureDescription", Namespace = "Ozeki")]
	public class OzBusinessProcedureDescription : OzManagedItemWithVisibleName
    {
        [OzA_List]
        public string Version { get; set; }

        protected override string GetID() // base property for managed item
        {
            // For Name Onboarding and the default Version, the ID is the file-name form of
            // Onboarding followed by _1.0.0.
            return this.Name.ToFileName() + "_" + Version;
        }

        public Type BaseType { get; set; }

        public OzBusinessProcedureTrigger Trigger;
        public List<OzBusinessCondition> Conditions;
        public OzTask ActionToTake;

        public OzBusinessProcedureDescription()
		{
            Version = "1.0.0";
		}
    }
}
