/*
 * Base model whose virtual Dispose releases nothing, leaving any cleanup to overrides.
 */
namespace Ozeki
{
    [DoNotObfuscateType]
    public class OzGPC_ModelBase : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }
}
