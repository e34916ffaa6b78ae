/*
 * Two combo boxes list, in alphabetical order, the nice type names of GPC types found by
 * reflection: one lists display controls and the other lists input controls. Types without a nice
 * type name are left out. The display box preselects "Label" and the input box preselects "Text
 * box".
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
	public class OzGPC_ComboBoxDisplayType : OzGPC_ComboBox
	{
		public OzGPC_ComboBoxDisplayType()
		{
			foreach (string s in GetInputTypes())
				AddOption(s);

			SetSelected("Label");
		}

		public List<string> GetInputTypes()
		{
			Type[] types = OzReflection.GetDisplayGPCTypes();

			List<string> names = new List<string>();

			foreach (Type type in types)
			{
				OzA_NiceTypeName ntn = OzReflection.GetCustomAttribute<OzA_NiceTypeName>(type);

				// A type without a nice type name is skipped, so it cannot be chosen from the
				// combo box.
				if (ntn != null)
					names.Add(ntn.Name);
			}

			names.Sort();

			return names;
		}
	}

	public class OzGPC_ComboBoxInputType : OzGPC_ComboBox
	{
		public OzGPC_ComboBoxInputType()
		{
			foreach (string s in GetInputTypes())
				AddOption(s);

			SetSelected("Text box");
		}

		public List<string> GetInputTypes()
		{
			Type[] types = OzReflection.GetInputGPCTypes();

			List<string> names = new List<string>();

			foreach (Type type in types)
			{
				OzA_NiceTypeName ntn = OzReflection.GetCustomAttribute<OzA_NiceTypeName>(type);

				if (ntn != null)
					names.Add(ntn.Name);
			}

			names.Sort();

			return names;
		}
	}
}
