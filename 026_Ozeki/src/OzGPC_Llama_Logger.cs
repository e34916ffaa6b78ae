/*
 * Event page showing entries from the GGUF feature's llama log source.
 */
namespace Ozeki
{
    public class OzGPC_Llama_Logger : Page_Events
    {
        public OzGPC_Llama_Logger() : base(OzFeatureAIGGUF.Instance.LogSourceLLama, 2000)
        {
            this.FillArea();
        }
    }
}
