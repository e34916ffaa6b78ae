/*
 * Holds text-input attributes as preformed strings and renders through the base input with type
 * "text".
 */
using System;
using System.Text;

namespace Ozeki
{
    public class OzGPC_TextBox_Model : OzGPC_Input_Model
    {
        public string SpellCheck { get; set; }
        public string Placeholder { get; set; }
        public string MaxLength { get; set; }

        protected override String GetHTML(string type, OzHttpRequestParams req = null)
        {
	        return base.GetHTML("text", req);
        }

        /// <summary>
        /// Passes Placeholder, MaxLength and SpellCheck, in that order, in place of the caller's
        /// properties.
        /// </summary>
        protected override void GetInherit(StringBuilder builder, params string[] properties)
        {
            base.GetInherit(builder, new[]
            {
                Placeholder, MaxLength, SpellCheck
            });
        }
    }
}
