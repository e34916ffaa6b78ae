/*
 * Licence limitation with short code M that counts Modbus lines and defaults to four; the
 * constructor copies the constant into ShortCode.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[System.Serializable]
    [DataContract(Name = "OzLimitationModbusLineCount", Namespace = "Ozeki")]
	[OzA_NiceTypeName("M")]
	public class OzLimitationModbusLineCount : OzLimitation
	{

		public const string GetShortCode = "M";

		public override string DefaultValue { get => "4"; }

		public override string FullName { get => "Modbus Line Count (M)"; }

		public OzLimitationModbusLineCount()
			: base()
		{
			ShortCode = GetShortCode;
		}

	}
}
