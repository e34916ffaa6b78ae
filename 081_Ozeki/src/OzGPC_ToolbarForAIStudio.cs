/*
 * Fills the AI studio toolbar with page icons, grouped by separators, plus an external Hugging
 * Face models link. The icons are keyed by the same names that ?a= links use elsewhere: Home,
 * AIModels, AIBots and AIGateway.
 */
namespace Ozeki
{
   #region Administration
   public class OzGPC_ToolbarForAIStudio : OzGPC_Toolbar
    {
        public OzGPC_ToolbarForAIStudio(OzAppGw app, OzGPC rightContent = null) : base(rightContent, "Default_image.png", true)
		{
			// Every internal icon uses the app's root path, built from AppName, as its href and
			// opens in the same page.
			string appHref = "/"+app.AppName;
			{
				AddIcon("Home", new OzGPC_ToolbarButton("Home.svg", "Home", "AI studio home"), false, false, appHref, OzTargetPage._self);
                AddSeparator();
				AddIcon("AIModels", new OzGPC_ToolbarButton("OzIcon_manufacturing/040-manufacturing.svg", "AI Models", "Create AI models"), false, false, appHref, OzTargetPage._self);
				AddIcon("AIBots", new OzGPC_ToolbarButton("OzIcon_social_media/038-chat.svg", "AI Bots", "Setup your chat bots and applications"), false, false, appHref, OzTargetPage._self);
				AddSeparator();
				AddIcon("AIGateway", new OzGPC_ToolbarButton("OzIcon_business_and_people/074-transfer-1.svg", "Gateway", "Conenct AI agents to AI chat bots"), false, false, appHref, OzTargetPage._self);
				AddSeparator();
				AddIcon("AITools", new OzGPC_ToolbarButton("OzIcon_web_hosting/analytics-1.svg", "Tools"), false, false, appHref, OzTargetPage._self);
                AddIcon("Advanced", new OzGPC_ToolbarButton("OzGPC_SmartWelcome_Cog.svg", "Advanced", "Advanced"), false, false, appHref, OzTargetPage._self);
                AddSeparator();
				addHuggingFaceIcon();
				AddIcon("About", new OzGPC_ToolbarButton("Info.svg", "About"), false, false, appHref, OzTargetPage._self);
			}
		}

		private void addHuggingFaceIcon()
		{
			// Unlike the other icons, this key is a full external URL that filters models by the
			// gguf library. No app href or target page is passed.
			string href = "https://huggingface.co/models?library=gguf";
			var clickable = new OzGPC_ToolbarButton ("hf-logo-pirate.svg", "Hugging");
			AddIcon (href, clickable, true, true);
		}
	}
	#endregion Administration
}
