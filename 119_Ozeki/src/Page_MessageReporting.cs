/*
 * Builds a management page for message reporters over the shared reporter manager.
 */
namespace Ozeki
{
	public class Page_MessageReporting : Page_Manager<OzMessageReporter>
	{
		public Page_MessageReporting() : base(OzMessageReporterManager.Instance)
		{
		}
	}
}
