using System;

namespace Ozeki
{
    /// <summary>
    /// The AI tools: a navigation panel with one node per tool; each node shows a new instance
    /// of the tool's component.
    /// </summary>
    public class OzGPC_AITools : OzGPC_NavigationPanel
    {
        public OzGPC_AITools()
        {
            MenuWidth = "220px";
            AddClass(Class_Blue);
        }

        public OzGPC_NavigationPanelNode RegisterNode(string label, Type gpcType)
        {
            OzGPC content;
            try
            {
                content = Activator.CreateInstance(gpcType) as OzGPC;
            }
            catch (Exception ex)
            {
                content = new OzGPC_Label("The tool could not be opened. " + (ex.InnerException ?? ex).Message);
            }
            return AddNode(label, content ?? new OzGPC_Label(gpcType.Name));
        }
    }
}
