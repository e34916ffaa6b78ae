/*
 * An ArrayList that upper-cases string items with the invariant culture on Add while useUpperCase
 * is true, and prints its items as a semicolon-separated string.
 */
using System;
using System.Collections;
using System.Globalization;

namespace CyneTra
{
	[Serializable()]
	public class ozStringArrayList : System.Collections.ArrayList {

        public bool useUpperCase = true;

        public ozStringArrayList()
        {

        }
		//override Add
		public override int Add(Object item)
		{
			// Only Add is overridden, so strings stored through other ArrayList members such as
			// Insert keep their case.
			if (item is string & useUpperCase)
			{
                return base.Add(item.ToString().ToUpper(CultureInfo.InvariantCulture));
            }
            else
            {
                return base.Add(item);
            }			
		}

		//--ToString
		//Override the base classa ToString method usinf ItemInfo
		public override string ToString() 
		{
			return ItemInfo();
		}

		//--ItemInfo method
		public string ItemInfo()
		{
			string msg = "";
			for (int i = 0; i < this.Count; i++)
			{
				// Each item gets a trailing ";", so "A" and "B" give "A;B;", and an empty list
				// gives "".
				msg = msg + this[i].ToString() + ";";
			}

			return(msg);
		}

	}
}
