/*
 * Two label controls that each pass the station ID and a fixed length of 12 to the same shortening
 * base label.
 */
namespace Ozeki
{
	public class OzGPC_LabelShort : OzGPC_LabelShortened_Expand
	{
		public OzGPC_LabelShort(string stationID) : base(stationID, 12)
		{
		}		
	}

	//-------------------------------------------------------------------------
	public class OzGPC_StationID : OzGPC_LabelShortened_Expand
	{
		public OzGPC_StationID(string stationID) : base(stationID, 12)
		{
		}
	}
}
