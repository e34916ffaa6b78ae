/*
 * Wraps an EventHandler so that only a weak reference to its target is kept, letting subscribers
 * be collected. Handler rebuilds a delegate from the stored method on every call and returns
 * silently once the target is gone. A static-method callback has a null target, so Handler never
 * calls it.
 */
using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;

namespace Ozeki
{
    public sealed class OzWeakEventHandler<TEventArgs> where TEventArgs : EventArgs
    {
        private readonly WeakReference _targetReference;
        private readonly MethodInfo _method;

        public OzWeakEventHandler(EventHandler<TEventArgs> callback)
        {
            _method = callback.Method;
            _targetReference = new WeakReference(callback.Target, true);
        }

        public void Handler(object sender, TEventArgs e)
        {
            object target = _targetReference.Target;
            if (target == null)
                return;

            var callback = (Action<object, TEventArgs>)Delegate.CreateDelegate(typeof(Action<object, TEventArgs>), target, _method, true);

            if (callback != null)
                callback(sender, e);
        }
    }
}
