/*
 * Tools page: a flex container that stretches to fill its parent. It hosts an OzGPC_AITools
 * control with four nodes, each registered with a label and a control type.
 */
using Ozeki;

namespace Ozeki
{
	public class Page_AIStudio_Tools : OzGPC_List
	{
		#region Constructor
		public Page_AIStudio_Tools()
		{
			this.CSS.Box.Display = BoxDisplay.Flex;
			this.CSS.Box.Flex = "1";
			this.CSS.Box.AlignItems = BoxAlignItems.Stretch;
			this.CSSUpdate();

			var aiTools = new OzGPC_AITools ();

			aiTools.RegisterNode ("GGUF", typeof(OzGPC_GGUF_Visualizer));
			aiTools.RegisterNode ("GPU cards", typeof(OzGPC_GPUInfo));

			aiTools.RegisterNode ("GPU logs", typeof(OzGPC_Llama_Logger));

			aiTools.RegisterNode ("GPU allocation", typeof(OzGPC_FeatureAI_Logger));


			Add (aiTools);
		}
		#endregion Constructor
	}
}
