/*
 * Holds process-wide static state: a lock object created on first access, the common log source, a
 * JS version string, replaceable resource-loader delegates, and running and stopping flags that
 * any code can read or set.
 */
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace Ozeki
{
	public static class CyneTra
	{
		static object _sync;
		public static object Sync
		{
			get
			{
				if(_sync==null)
					_sync=new object();
				return _sync;
			}
		}

        public static OzLogSource LogSourceGPC = OzLogSource.Create("Common");
        public static string JSVersion = "1";

		public static OzResourceStreamLoaderType ResourceStreamLoader;
		public static OzResourceFileLoaderType LoadResource;
		public static OzResourceFileLoaderType LoadResourceFromFile;

		public static bool IsStopping;
		public static bool IsRunning;

	}
}
