/*
 * A list component whose Dispose is overridden to do nothing, so base disposal is skipped.
 */
namespace Ozeki
{
    public class OzGPC_LoginProgress : OzGPC_List
    {
        public override void Dispose()
        {
        }
    }
}
