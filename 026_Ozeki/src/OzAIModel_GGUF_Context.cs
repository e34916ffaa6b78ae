namespace Ozeki
{
    public partial class OzAIModel_GGUF : OzAIModel
    {

    }
}
