/*
 * Provides a lazily created, lock-guarded singleton of the call count inspector; the constructor
 * is protected, so outside subclasses Instance is the only way to obtain one.
 */
namespace Ozeki
{
	public class OzPBXCallCountInspector
	{
		private static OzPBXCallCountInspector _instance;
		private static readonly object _sync = new object();

		public void Install()
		{
			// do nothing for the time being
			return;
		}

		private void callCountCheck()
		{

		}

		public static OzPBXCallCountInspector Instance
		{
			get
			{
				if (_instance != null)
				{
					return _instance;
				}

				lock (_sync)
				{
					if (_instance != null)
					{
						return _instance;
					}

					_instance = new OzPBXCallCountInspector();
					return _instance;
				}
			}
		}

		protected OzPBXCallCountInspector()
		{

		}
	}
}
