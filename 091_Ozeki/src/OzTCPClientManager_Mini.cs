/*
 * Default manager from the factory that does nothing: Add ignores clients, and ContainsKey and
 * Remove always return false, so no client is tracked.
 */
namespace Ozeki
{
    public class OzTCPClientManager_Mini : IOzTCPClient_Manager
    {
        public void Add(OzP_TCPClient item)
        {

        }

        public bool ContainsKey(string ID)
        {
            return false;
        }

        public bool Remove(OzP_TCPClient item, bool DisposeAfterRemove = true)
        {
            return false;
        }
    }
}
