/*
 * Application profile that applies the product settings and then builds the kernel, logging each
 * stage to the event log.
 */
using System;

namespace Ozeki
{
    public class OzAppProfile10 : OzAppProfile
    {
        public OzAppProfile10()
        {
            ProgramInit.Instance.WriteEventLog("OzAppProfile10 constructor start");

            try
            {
                // Settings must be in place before the kernel is constructed; if either step
                // throws, the error is only logged and Kernel stays null.
                ProgramSettings10.Init();
                Kernel = new ZaltaVel10();
                ProgramInit.Instance.WriteEventLog("OzAppProfile10 constructor end");
            }
            catch (Exception ex)
            {
                ProgramInit.Instance.WriteEventLog("Error during app profile constructor: " + ex.Message + " " + ex.StackTrace);
            }
        }
    }
}
