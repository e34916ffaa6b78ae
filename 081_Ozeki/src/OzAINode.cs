using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A node of the AI system, with its own details page.
    /// </summary>
    [OzA_NiceTypeName("AI node", Plural = "AI nodes")]
    [OzA_Icon("OzIcon_web_hosting/analytics-1.svg")]
    [DataContract(Name = "OzAINode", Namespace = "Ozeki")]
    public class OzAINode : OzManagedItemWithDetails
    {
    }
}
