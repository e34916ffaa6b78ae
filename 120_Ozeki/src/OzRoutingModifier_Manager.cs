/*
 * Keeps a routing rule's ordered list of modifiers. Each new instance is seeded with four default
 * modifiers: one each for the sender, the recipient, the text and the from/to swap.
 */
using ObmeLia.Security;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Collections.Concurrent;
namespace Ozeki
{
    [DataContract(Name = "OzRoutingModifier_Manager", Namespace = "Ozeki")]
    public class OzRoutingModifier_Manager : OzItemManagerOrdered<OzRoutingModifier>
    {
        public OzRoutingModifier_Manager() 
        {
            // The defaults are added at construction, so a rule's modifier manager starts out
            // holding them.
            Add(CreateDefaultEntries());
        }

        public override List<OzRoutingModifier> CreateDefaultEntries()
        {
            return new List<OzRoutingModifier>
            {
                new OzRoutingModifier_ReplaceFrom(),
                new OzRoutingModifier_ReplaceTo(),
                new OzRoutingModifier_ReplaceText(),
                new OzRoutingModifier_SwapSenderAndReceiver()
            };
        }
    }
}
