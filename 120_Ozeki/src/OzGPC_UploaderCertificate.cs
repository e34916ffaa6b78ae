namespace Ozeki
{
	/// <summary>
	/// Keeps only 1 file named as defined. Overwrites the name if needed.
	/// </summary>
	public class OzGPC_UploaderCertificate : OzGPC_UploaderWithExtension
	{
		/// <summary>
		/// Accepts .pfx and .p12 files and stores them in the same Dir that the certificate configs
		/// use for their paths.
		/// </summary>
		public OzGPC_UploaderCertificate() :base(".pfx, .p12", OzCertificate.Dir , true)
		{
		}
		
	}
}
