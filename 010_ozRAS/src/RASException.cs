/*
 * Wraps RAS API failures in an exception. Its message combines the numeric code with text looked
 * up through RasGetErrorString, or with the caller's own description under the fixed code 1999.
 */
using System;
using System.Text;

namespace ozRAS
{
	public class RasException : Exception
	{
		private uint _errorCode;
		public uint ErrorCode { get { return _errorCode; } }

		public RasException(uint errorCode) : base(Code2RasErrorMessage(errorCode))
		{
			this._errorCode = errorCode;
		}

		public RasException(string errorDesc) : base(String.Format("RAS Error Code: {0} - RAS Error Description: {1}", 1999, errorDesc))
		{
			this._errorCode = 1999;
		}

		#region Tools
		internal static string Code2RasErrorMessage(uint errorCode)
		{
			try
			{
				StringBuilder errorMsg = new StringBuilder(512);

				// A nonzero result means no text was found; the throw lands in the catch below,
				// giving e.g. "Error Code: 5 - Error Description: Unknow RAS exception."
				if(Ras.RasGetErrorString(errorCode, errorMsg, errorMsg.Capacity) > 0)
					throw new Exception("Unknow RAS exception.");

				return String.Format("RAS Error Code: {0} - RAS Error Description: {1}", errorCode, errorMsg);
			}
			catch (Exception ex)
			{
				return String.Format("Error Code: {0} - Error Description: {1}", errorCode, ex.Message);
			}
		}
		#endregion
	} // End Ras exception class
}
