/*
 * Page whose only content is the admin view built by the AI model manager singleton.
 */
namespace Ozeki
{
    public class Page_AI_Models : OzGPC_Page
    {
		public Page_AI_Models()
		{
            OzGPC gpc = createAIModelManagerGPC();
            Add(gpc);
        }

        private OzGPC createAIModelManagerGPC()
        {
            return OzAIModelManager.Instance.Admin();
        }
    }
}
