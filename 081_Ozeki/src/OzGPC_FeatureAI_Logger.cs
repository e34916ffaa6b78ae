namespace Ozeki
{
    /// <summary>
    /// The log of the AI feature: which model held the GPU and when.
    /// </summary>
    public class OzGPC_FeatureAI_Logger : Page_Events
    {
        public OzGPC_FeatureAI_Logger() : base(OzFeatureAI.Instance.LogSource, 2000)
        {
        }
    }
}
