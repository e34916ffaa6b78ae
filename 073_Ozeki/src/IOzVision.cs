/*
 * Declares the vision contract: a managed log of detected images.
 */
namespace Ozeki
{
	public interface IOzVision
	{
		public OzItemManager<OzDetectionLog_Vision> DetectedImages { get;  }

	}
}
