namespace Ozeki
{
	/// <summary>
	/// Supported compiler types.
	/// </summary>
	public enum OzCompilerType
	{
		/// <summary>
		/// The connection should be compiled with the C# compiler of .NET.
		/// </summary>
		[OzA_NiceTypeName("CSharp")]
		CSharp = 0,
		/// <summary>
		/// The connection should be compiled with the Visual Basic compiler of .NET.
		/// </summary>
		[OzA_NiceTypeName("VisualBasic")]
		VisualBasic = 1
	}
}
