using System;

namespace Ozeki
{
    /// <summary>
    /// Extension methods that raise events. Each subscriber is called separately, so one that
    /// throws does not stop the others.
    /// </summary>
    public static class OzEventArgsExtension
    {

        /// <summary>Raises an event.</summary> 
        /// <param name="handler">The current event.</param> 
        /// <param name="sender">The tsender of the event.</param> 
        /// <returns>bool</returns> 
        public static bool Raise(this EventHandler handler, object sender, Action<Exception> errorAction = null)
        {
            // A null handler means no subscribers. The method returns false, and the return value
            // tells whether an invocation was attempted.
            if (handler == null)
            {
                return false;
            }

            return InnerRaise(handler, sender, EventArgs.Empty, errorAction);
        }

        /// <summary>Raises an event.</summary> 
        /// <param name="handler">The current event.</param> 
        /// <param name="sender">The sender of the event.</param> 
        /// <param name="args">The arguments.</param> 
        /// <returns>bool</returns> 
        public static bool Raise(this EventHandler handler, object sender, EventArgs args, Action<Exception> errorAction = null)
        {
            // A null args value is refused here and false is returned. No subscriber is called.
            if (handler == null || args==null)
            {
                return false;
            }
            return InnerRaise(handler, sender, args, errorAction);
        }

        /// <summary>Raises an event.</summary> 
        /// <param name="handler">The current event.</param> 
        /// <param name="sender">The sender of the event.</param> 
        /// <returns>bool</returns> 
        public static bool Raise<T>(this EventHandler<T> handler, object sender, Action<Exception> errorAction = null)
        {
            if (handler == null || !(EventArgs.Empty is T))
            {
                return false;
            }

            return InnerRaise(handler, sender, EventArgs.Empty, errorAction);
        }

        /// <summary>Raises an event.</summary> 
        /// <param name="handler">The current event.</param> 
        /// <param name="sender">The tsender of the event.</param> 
        /// <param name="args">The arguments.</param> 
        /// <returns>bool</returns> 
        public static bool Raise<T>(this EventHandler<T> handler, object sender, EventArgs args, Action<Exception> errorAction = null)
        {
            if (handler == null || args == null)
            {
                return false;
            }
            return InnerRaise(handler, sender, args, errorAction);
        }


        /// <summary>Raises an event.</summary> 
        /// <param name="handler">The current event.</param> 
        /// <param name="sender">The sender of the event.</param> 
        /// <param name="args">The arguments.</param> 
        /// <returns>bool</returns> 
        public static bool Raise<T>(this EventHandler<T> handler, object sender, T args, Action<Exception> errorAction = null)
        {
            // For a value-type T, args is never null, so only the handler check applies.
            if (handler == null || args == null)
            {
                return false;
            }
            return InnerRaise(handler, sender, args, errorAction);
        }

        /// <summary>
        /// GetInvocationList is taken once, so subscribers added or removed while the event is
        /// being raised do not affect this raise.
        /// </summary>
        private static bool InnerRaise(Delegate handler, object sender, object args, Action<Exception> errorAction)
        {
            foreach (var item in handler.GetInvocationList())
            {
                invokeEvent(item, sender, args, errorAction);
            }

            return true;
        }

        /// <summary>
        /// Subscribers whose target is an IOzDisposable that is already disposed are skipped.
        /// Static handlers have a null Target and always run. Exceptions from DynamicInvoke come
        /// wrapped in TargetInvocationException.
        /// </summary>
        private static void invokeEvent(Delegate item, object sender, object args, Action<Exception> errorAction)
        {
            try
            {
                IOzDisposable disposable = item.Target as IOzDisposable;
                if (disposable == null)
                    item.DynamicInvoke(new object[] { sender, args });
                else
                {
                    if (!disposable.IsDisposed)
                        item.DynamicInvoke(new object[] { sender, args });
                }
            }
            catch (Exception ex)
            {
                // Without an errorAction, exceptions from subscribers are swallowed without any
                // report.
                if (errorAction == null)
                    return;

                errorAction(ex);
            }
        }

    }
}
