namespace Ozeki
{
    /// <summary>
    /// Get this object at request evaluate
    /// </summary>
    public interface IOzEvaluate
    {
        string EvaluteToString(OzHttpRequestParams r);
    }
}
