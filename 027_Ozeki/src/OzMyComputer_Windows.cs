/*
 * Forwards Windows power-mode notifications to OzFeatureMyComputer. TakeOver registers start and
 * stop actions with the feature; starting subscribes to SystemEvents.PowerModeChanged, and
 * stopping unsubscribes.
 */
using Microsoft.Win32;
using System.Linq;

namespace Ozeki
{
    public class OzMyComputer_Windows
    {
        /// <summary>
        /// Only registers the hooks; the event subscription happens when the feature runs its start
        /// actions.
        /// </summary>
        public static void TakeOver()
        {
            OzFeatureMyComputer.Instance.RegisterStartActions(DoStart);
            OzFeatureMyComputer.Instance.RegisterStopActions(DoStop);
        }

        private static void DoStart()
        {
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }

        private static void DoStop()
        {
            // Without this removal the static SystemEvents event would keep invoking the handler
            // after the feature stops.
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
        }

        private static void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    // The feature callback runs before the log entry is written.
                    OzFeatureMyComputer.Instance.CallOnComputerPowerModeResume();
                    OzLogger.Log(OzFeatureMyComputer.Instance.LogSource, LogLevel.Info, "The computer is about to resume from a suspended state.");
                    break;
                case PowerModes.Suspend:
                    OzFeatureMyComputer.Instance.CallOnComputerPowerModeSuspend();
                    OzLogger.Log(OzFeatureMyComputer.Instance.LogSource, LogLevel.Info, "The computer has been suspended.");
                    break;
                case PowerModes.StatusChange:
                    OzFeatureMyComputer.Instance.CallOnComputerPowerModeStatusChange();
                    break;
                // Any other mode is ignored.
                default:
                    break;
            }
        }
    }
}
