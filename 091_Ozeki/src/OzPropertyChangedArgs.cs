/*
 * Event arguments that name a changed property and, with the second constructor, its new value;
 * otherwise Value stays null.
 */
using System;

namespace Ozeki
{
	public class OzPropertyChangedArgs : EventArgs
	{
		public string Property { get; private set; }
		public object Value { get; private set; }

		public OzPropertyChangedArgs(string name)
		{
			Property = name;
			Value = null;
		}

		public OzPropertyChangedArgs(string name, object value)
			: this(name)
		{
			Value = value;
		}
	}

}
