namespace Ozeki
{
    /// <summary>
    /// An application of the AI app (an AI chat bot); the kinds are registered under
    /// OzTypeSelector_Reg&lt;IOzAIApplication&gt;.
    /// </summary>
    public interface IOzAIApplication
    {
    }
}
