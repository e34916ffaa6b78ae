/*
 * Holds one message counter for the destination limit modifier. Destination is stored as the
 * managed item's ID, so the manager looks records up by it; the limit modifier stores its
 * address-plus-window key there. TimeWindow records which period bucket the count belongs to.
 */
namespace Ozeki;

[OzA_NiceTypeName("Message Limit by Time Period", ShortName = "Limit by time")]
public class OzPCI_MLBD_CountRec : OzManagedItem
{
	[OzA_List("Destination")]
	public string Destination
	{
		get
		{
			return base.ID;
		}
		set
		{
			base.ID = value;
		}
	}

	[OzA_List("Time window")]
	public long TimeWindow { get; set; }

	[OzA_List("Number of messages sent")]
	public int NumOfMessages { get; set; }

	public OzPCI_MLBD_CountRec()
	{
	}

	public OzPCI_MLBD_CountRec(string destination, long timeWindow)
	{
		Destination = destination;
		TimeWindow = timeWindow;
	}
}

public class OzPCI_MLBD_CountRec_Manager : OzItemManager<OzPCI_MLBD_CountRec>
{
	public OzPCI_MLBD_CountRec_Manager()
	{
	}
}
