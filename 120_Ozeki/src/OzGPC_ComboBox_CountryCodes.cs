/*
 * Adapts the country code enum combo box to a string property: values arrive as enum names and are
 * handed back as names.
 */
using System;

namespace Ozeki
{
	public class OzGPC_ComboBox_CountryCodes : OzGPC_ComboBox_Enum<OzCountryCodeEnum>
	{
		public override void SetValue(object value)
		{
			string valueStr = value as string;
			if (valueStr == null)
				return;
			OzCountryCodeEnum parsed;
			// A non-string or unparsable value leaves the current selection unchanged.
			if(Enum.TryParse(valueStr, out parsed))
			{
				Value = parsed;
			}
		}

		public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
		{
			to = null;
			object parsed;
			var parsable = base.TryParse(request, sender, from, out parsed);
			if (parsable)
			{
				if (parsed != null)
				{
					// On a failed parse or a null result, to stays null.
					to = parsed.ToString();
				}
			}
			return parsable;
		}
	}
}
