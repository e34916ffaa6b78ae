/*
 * Declares a business event handler contract with a single Start call, plus enums that choose how
 * an event is handled and when responses are expected.
 */
namespace Ozeki
{
    public interface IOzBusinessEventHandler
    {
        void Start();
    }

    public enum OzBusinessEventHandleMode
    {
        [OzA_NiceTypeName("Drop")]
        Drop,
        [OzA_NiceTypeName("Start procedure")]
        StartProcedure
    }

    public enum OzBusinessEventResponseMode
    {
        None,
        Immediate,
        Later,
        AtLeastOneResponseIsRequired
    }
}
