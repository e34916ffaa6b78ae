namespace Ozeki
{
	/// <summary>
	/// Windows gets a plain port-name picker; other systems get the subclass whose name can also be
	/// typed in by hand.
	/// </summary>
	public static class OzConfigOfSerialPortFactory
	{
		/// <summary>
		/// This class assumes that if the serial port ID is agreed upon, the serial connection will be applied to the same port.
		/// </summary>
		public static OzConfigOfSerialPortWithPortName CreateConfig()
		{
			if (CommonOS.Os == OsType.Win)
				return new OzConfigOfSerialPortWithPortName();			
			return new OzConfigOfSerialPortWithEditableName();
		}
	}
}
