
namespace Ozeki;

/// <summary>
/// Fills its area as a grid and hosts an AI tools control with three named nodes, "GPU cards", "GPU
/// logs" and "GPU allocation", each bound to a control type.
/// </summary>
public class Page_AI_GPU : OzGPC_List
{
	public Page_AI_GPU()
	{
		CSS.Box.Display = BoxDisplay.Grid;
		CSS.Box.Flex = "1";
		CSS.Box.AlignItems = BoxAlignItems.Stretch;
		CSSUpdate();

		var aiTools = new OzGPC_AITools();
		aiTools.RegisterNode("GPU cards", typeof(OzGPC_GPUInfo));
		aiTools.RegisterNode("GPU logs", typeof(OzGPC_Llama_Logger));
		aiTools.RegisterNode("GPU allocation", typeof(OzGPC_FeatureAI_Logger));
		Add(aiTools);
	}
}
