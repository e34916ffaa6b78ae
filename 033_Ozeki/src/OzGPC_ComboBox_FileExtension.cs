/*
 * Combo box whose options are pairs of (extension, description). It shows each pair as
 * "description (*extension)" and uses the extension as the option key. For example, (".txt",
 * "Text") is labeled "Text (*.txt)" with the key ".txt". The list always starts with a null
 * option, which is selected after every rebuild.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
	public class OzGPC_ComboBox_FileExtension : OzGPC_ComboBox<KeyValuePair<string, string>>
	{
		public OzGPC_ComboBox_FileExtension()
		{
		}

		public OzGPC_ComboBox_FileExtension(string name, string nullOptionName = null)
			: base(name, nullOptionName)
		{
		}

		/// <summary>
		/// The null option is labeled "All types (*.*)" for this overload.
		/// </summary>
		public OzGPC_ComboBox_FileExtension(string name, List<KeyValuePair<string, string>> options)
			: base(name, "All types (*.*)", options)
		{
		}

		protected override void AddOption(IEnumerable<KeyValuePair<string, string>> options)
		{
			// Added before the real options, so index 0 is the null option, and
			// SetSelectedOption(0) at the end selects it.
			base.AddNullOption();
			if (options != null)
			{
				foreach (KeyValuePair<string, string> option in options)
				{
					base.AddOption(ConvertValueToString(option), option.Value + " (*" + option.Key + ")").Object = option;
				}
			}
			base.SetSelectedOption(0);
		}

		public void AddOptions(List<KeyValuePair<string, string>> options)
		{
			AddOption(options);
		}

		protected override string ConvertValueToString(KeyValuePair<string, string> keyValuePair)
		{
			return keyValuePair.Key;
		}

		/// <summary>
		/// Any argument that is not a string pair, including null, resets the value to the default
		/// pair, whose key and value are null.
		/// </summary>
		public void SetOption(object obj = null)
		{
			if (obj is KeyValuePair<string, string> value)
			{
				base.Value = value;
			}
			else
			{
				base.Value = default(KeyValuePair<string, string>);
			}
			Refresh();
		}
	}
}
