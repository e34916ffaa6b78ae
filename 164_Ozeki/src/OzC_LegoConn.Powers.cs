/*
 * Adds an event-log power and a connection-state power after the base powers.
 */
namespace Ozeki
{
    partial class OzC_LegoConn
    {
        protected override void CreatePowers()
        {
            base.CreatePowers();
            CreatePower(typeof(OzPowerEventLog));
            CreatePower(typeof(OzPowerConnectionState));
        }
    }
}
