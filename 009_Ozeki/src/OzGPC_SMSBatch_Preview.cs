/*
 * Declares an empty preview class with only a parameterless constructor.
 */
namespace Ozeki
{
    class OzGPC_SMSBatch_Preview
    {
        public OzGPC_SMSBatch_Preview()
        {
        }
    }
}
