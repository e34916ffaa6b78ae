/*
 * Runs callbacks on one WPF dispatcher chosen at first use: BeginInvoke posts them without
 * waiting, Invoke blocks until they have run, and CheckAccess tells whether the caller is on that
 * dispatcher's thread. With Dispatcher.CurrentDispatcher, the first calling thread becomes the
 * target for the rest of the process.
 */
using Ozeki.Common;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Ozeki.Media
{
	public static class VideoDispatcher
	{
		private static Dispatcher? dispatcher;
		private static DispatcherSynchronizationContext? context;
		private static object sync = new object();

		public static bool CheckAccess()
		{
			Init();
			return dispatcher?.CheckAccess() ?? false;
		}

		public static void BeginInvoke(SendOrPostCallback callback, params object?[] parameters)
		{
			Init();
			context.Post(callback, parameters);
		}

		public static void Invoke(SendOrPostCallback callback, params object?[] parameters)
		{
			Init();
			context.Send(callback, parameters);
		}

		private static void Init()
		{
			if (context != null)
				return;

			lock (sync) {
				// Checked again inside the lock, so two first callers create only one context.
				if (context != null)
					return;

				if (CyneTraWindows.IsRunningOnWindows())
				{
					if (Application.Current != null)
					{
						// On Windows, the application dispatcher is used when a WPF
						// Application exists; otherwise the current thread's dispatcher is used.
						dispatcher = Application.Current.Dispatcher;
					}
					else
					{
						dispatcher = Dispatcher.CurrentDispatcher;
					}
				}
				else
				{
					dispatcher = Dispatcher.CurrentDispatcher;
				}
				context = new DispatcherSynchronizationContext(dispatcher);
			}
		}
	}
}
