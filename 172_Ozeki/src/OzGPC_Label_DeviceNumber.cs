/*
 * Label that shows digits split into dash-separated groups, while its Text getter hands back the
 * value with every dash removed.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// A gui label that shows a device number in dash separated groups of three digits.
    /// </summary>
    public class OzGPC_Label_DeviceNumber : OzGPC_Label
    {
         public OzGPC_Label_DeviceNumber()
        {
        }

         public OzGPC_Label_DeviceNumber(string s) : base(s)
         {           
         }

        public override string Text
        {
            get
            {
                // Stripping all dashes undoes the grouping from the setter, so grouped digits
                // written and then read come back without separators.
                return base.Text.Replace("-","");
            }
            set
            {
                base.Text = CyneTraStrings.ToThousandGroups(value,"-");
            }
        }
    }
}
