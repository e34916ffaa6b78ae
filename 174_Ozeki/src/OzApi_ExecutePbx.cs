namespace Ozeki
{
	///	<summary>
	///	OzApi_Execute object of OzApi_Commands for Ozeki PBX. This will be used when executing 
	///	all PBX-related commands.
	///	</summary>
	public class OzApi_ExecutePbx : OzApi_Execute
	{
		private static OzApi_ExecutePbx _instance = null;
		private static readonly object _sync = new object();

		public static OzApi_ExecutePbx Instance
		{
			get
			{
				// Checked once outside the lock so later reads skip locking, and again inside so
				// two racing first callers still get one executor.
				if (_instance != null)
					return _instance;

				lock (_sync)
				{
					if (_instance != null)
						return _instance;

					_instance = new OzApi_ExecutePbx();
					return _instance;
				}
			}
		} // Instance

		/// <summary>
		/// Private so the executor is only obtained through Instance.
		/// </summary>
		private OzApi_ExecutePbx()
		{
		} // OzApi_ExecutePbx
	} // OzApi_ExecutePbx
} // Ozeki
