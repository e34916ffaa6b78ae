/*
 * Decides whether a business event starts a procedure. Trigger builds fresh condition objects from
 * a map of condition types to constructor arguments and checks each one against the context. If
 * all pass, it instantiates the procedure type registered under BusinessProcedureTypeID.
 */
using System;
using System.Collections.Generic;

using Ozeki.Core;

namespace Ozeki
{
    public class OzBusinessProcedureTrigger : OzManagedItem
    {
        public OzLogSource LogSource;
        public string BusinesEventTypeID;
        public string BusinessProcedureTypeID;
        /// <summary>
        /// Keys must derive from OzBusinessCondition and values are constructor arguments, with
        /// null meaning none; for example, typeof(OzBusinessCondition_ChatUserOnline) with new
        /// object[] { "user1" }.
        /// </summary>
        public Dictionary<Type, object[]> ConditionsRequiredToStartProcedure;

        /// <summary>
        /// Tries to evaluate the conditions contained in this object. If all conditions are satisfied the procedure is created.
        /// </summary>
        public OzTask Trigger(OzContext context)
        {
            // A null map starts the procedure without any checks; an empty map also starts it,
            // after a loop with nothing to check.
            if (ConditionsRequiredToStartProcedure == null)
            {
                return createBusinessProcedure();
            }

            foreach (var condition in getCurrentBusinessCondictions())
            {
                // Conditions are checked in the map's enumeration order, and the first one that
                // fails logs the reason and stops the rest.
                if (!condition.ConditionStands(context))
                {
                    OzLogger.Log(LogSource, LogLevel.Error,
                        "Business procedure " + BusinessProcedureTypeID +
                        " is not triggered by business event " + BusinesEventTypeID +
                        ", because business condition " + OzA_NiceTypeName.Get(condition.GetType()) + " does not stand."
                    );
                    return null;
                }
            }

            return createBusinessProcedure();
        }

        private List<OzBusinessCondition> getCurrentBusinessCondictions()
        {
            if (ConditionsRequiredToStartProcedure == null) return null;

            var result = new List<OzBusinessCondition>();
            foreach (var businessConditionStructure in ConditionsRequiredToStartProcedure)
            {
                var businessConditionType = businessConditionStructure.Key;
                var constructionData = businessConditionStructure.Value;
                if (constructionData == null) constructionData = new object[] { };

                // New instances are built on every call, so conditions keep no state between
                // triggers. A key that is not a condition makes this null, and the ConditionStands
                // call then throws.
                var newCondition = Activator.CreateInstance(businessConditionType, constructionData) as OzBusinessCondition;
                result.Add(newCondition);
            }

            return result;
        }
        
        private OzTask createBusinessProcedure()
        {
            // BusinessProcedureTypeID must name a registered procedure type whose T derives from
            // OzTask.
            return Activator.CreateInstance(OzBusinessProcedureTypeManager.Instance[BusinessProcedureTypeID].T) as OzTask;
        }

        public OzBusinessProcedureTrigger()
        {
        }
    }
}
