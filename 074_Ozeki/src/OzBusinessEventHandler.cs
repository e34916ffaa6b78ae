/*
 * Base for persisted business event handlers. The handler manager calls Start on each one, and the
 * default Start only marks the handler Connected.
 */
using System.Runtime.Serialization;

using Ozeki.Core;

namespace Ozeki
{
    [OzA_NiceTypeName("Business event handler")]
    [OzA_Description("This is a business event handler object")]
    [OzA_ListHeader(AddButtonVisible = OzVisibility.Hidden, RowClickBehaviour = OzEnum_RowClickBehaviour.Preview)]
    [DataContract(Name = "OzBusinessEventHandler", Namespace = "Ozeki")]
	public class OzBusinessEventHandler : OzManagedItemWithName, IOzBusinessEventHandler
    {
        /// <summary>
        /// Stays Unknown from construction until Start sets it to Connected.
        /// </summary>
        OzConnectionState ConnectionState;

        public virtual void Start()
        {
            ConnectionState = OzConnectionState.Connected;
        }

        public OzBusinessEventHandler()
		{
			ConnectionState =  OzConnectionState.Unknown;
        }

        
    }
}
