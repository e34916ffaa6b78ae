namespace OZX
{
	/// <summary>
	/// Holds the factory that makes the messages read from the wire; the program that uses the
	/// OZX packets puts its own factory here (see IOzxMessageFactory).
	/// </summary>
	public static class OzxMessageFactory
	{
		public static IOzxMessageFactory Instance
		{
			set;
			get;
		}
	}
}
