/*
 * Limits an any-connection's destinations to the connections that pass a predicate. A subclass
 * supplies the predicate as an expression tree. The setter compiles it once into a delegate, and
 * Match and both selection methods reuse that delegate.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A connection that have any connection as destinations that passes a given filter (condition).
    /// </summary>
    [DataContract(Name = "OzC_AnyFiltered", Namespace = "Ozeki")]
    [OzA_Icon(@"OzC_Net_TypeIcon.svg")]
    public class OzC_AnyFiltered : OzC_Any
    {
        /// <summary>
        /// Compiled form of Condition. It stays null until a subclass assigns Condition.
        /// </summary>
        private Func<OzC, bool> _conditionCompiled;
        /// <summary>
        /// The condition that checks which connection should be in the destination list
        /// </summary>
        protected Expression<Func<OzC, bool>> Condition
        {
            set
            {
                // Compiling happens once, here at assignment, so testing many connections does not
                // rebuild the delegate each time.
                this._conditionCompiled = value.Compile();
            }
        }

        public OzC_AnyFiltered()
        {

        }

        public bool Match(OzC c)
        {
            if (_conditionCompiled == null)
            {
                // With no condition assigned, no connection matches.
                return false;
            }
               
            return _conditionCompiled(c);
        }

        public override OzC selectPreferedDestination(OzC[] availableDestinations)
        {
            
            OzC[] destinations = availableDestinations.Where(_conditionCompiled).ToArray();
            if (destinations.Length == 0)
            {
                return null;
            }

            // The result is used directly as an index, so it must fall in
            // 0..destinations.Length-1. With 3 matches it must be 0, 1 or 2.
            int randomIndex = OzRandomProvider.Instance.GetNext(destinations.Length);


            return destinations[randomIndex];
        }

        public override OzC[] selectAllPossibleDestinations(OzC[] availableDestinations)
        {
            if (availableDestinations == null)
            {
                // A null list gives an empty array, not null.
                return new OzC[0];
            }

            return availableDestinations.Where(_conditionCompiled).ToArray();
        }
    }
}
