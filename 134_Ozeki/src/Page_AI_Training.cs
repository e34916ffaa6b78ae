/*
 * Shows a placeholder page saying that no AI models with training support are installed; the
 * constructor makes the list a flex box with centred items and then adds that single label.
 */
using Ozeki.OzConfig.Plugins.PluginCommon;

namespace Ozeki
{ 
    public class Page_AI_Training : OzGPC_List
    {
        public Page_AI_Training()
        {
            CSS.Box.Display = BoxDisplay.Flex;
            CSS.Box.Flex = "1";
            CSS.Box.AlignItems = BoxAlignItems.Center;
            CSSUpdate();

           
            var label = createLabel();
            Add(label);
        }

        private OzGPC createLabel()
        {
            return new OzGPC_Label("No AI models, that support training, are installed.");
        }
    }
}
