/*
 * Static helpers that read the shared CPU and memory providers; CPU utilization is returned as
 * text with "%" appended.
 */
namespace Ozeki
{
    public class OzHardwareInfo
    {
        public static string GetCurrentCpuUsage()
        {
            return OzCPUInformationProvider.Instance.Utilization + "%";
        }

        public static float GetAvailableRam()
        {
            return OzMemoryInformationProvider.Instance.FreePhysicalMemory();
        }

        public static void GetComponents(string hwclass)
        {
        }
    }
}
