using System.Security.Principal;
using System.Windows;

namespace Ozeki
{
    /// <summary>
    /// Windows-specific implementation of OzExecutionLevel.
    /// </summary>
    public class OzExecutionLevel_Windows : OzExecutionLevel
    {
        /// <summary>
        /// Takes over the execution level check implementation by setting the instance to this Windows-specific implementation.
        /// </summary>
        public static void TakeOver()
        {
            // Replaces the registered execution-level checker for all later callers.
            SetInstance(new OzExecutionLevel_Windows());
        }
        /// <summary>
        /// Checks if the application is executed as an administrator.
        /// </summary>
        /// <param name="intended">If true, the application is expected to run with administrator privileges; if false, it should not.</param>
        /// <param name="showWarning">If true, displays a warning message if the execution level does not match the intended state.</param>
        /// <returns>Returns true if executed as an administrator; false if executed without administrator privileges. Returns <paramref name="intended"/> if the check fails.</returns>
        public override bool IsExecutedAsAdmin(bool intended = false, bool showWarning = true)
        {
            try
            {
                bool isAdmin;
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    WindowsPrincipal principal = new WindowsPrincipal(identity);
                    // Without elevation a member of Administrators reports false here, because the
                    // token is filtered.
                    isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
                // With showWarning false no dialog is shown regardless of intended.
                if (!showWarning)
                    return isAdmin;
                if (isAdmin && !intended)
                {
                    // The message says exit, but this method only shows it and returns isAdmin;
                    // the caller decides whether to quit.
                    MessageBox.Show($"Ozeki is not intended to run with elevated privilege.\nClick OK to Exit.", "Startup error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (!isAdmin & intended)
                {
                    MessageBox.Show($"Ozeki is intended to run with elevated privilege.\nClick OK to Exit.", "Startup error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return isAdmin;
            }
            catch { return intended; }
        }
    }
}
