using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;

namespace Ozeki.Common
{
    /// <summary>
    /// Helper class for handling exceptions from native call
    /// </summary>
    public static class NativeExceptions
    {
        /// <summary>
        /// Executes an action with nested exception handling
        /// </summary>
        /// <param name="action">Action to execute, use a closure to wrap the call</param>
        /// <returns>True if action executed successfully</returns>
        [Obsolete]
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public static bool Try(System.Action action)
        {
            // Any exception from the action is swallowed and reported only as false, so the
            // exception itself is lost.
            try
            {
                action();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
