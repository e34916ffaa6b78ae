/*
 * Page whose constructor adds the admin control returned by the AI model manager singleton.
 */
using Ozeki;

namespace Ozeki
{
	public class Page_AIStudio_Models : OzGPC_Page
	{
		#region Constructor
		public Page_AIStudio_Models()
		{
			OzGPC item = createAIModelManagerGPC();
			base.Add(item);
		}
		#endregion Constructor


		private OzGPC createAIModelManagerGPC()
		{
			return OzAIModelManager.Instance.Admin();
		}
	}
}
