/*
 * Writes a password input tag with the model's value, which the password box sets to its token or
 * empty, and appends the common attributes and the placeholder attribute.
 */
using System.Text;

namespace Ozeki
{
public class OzGPC_PasswordBox_Model : OzGPC_Input_Model
    {
        public string Placeholder { get; set; }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<input id='" + ID + "' type='password' name='").Append(Name).Append("' autocomplete='new-password'");
            sb.Append(" value='").Append(Value).Append("'");

            Append(sb, Class);
            Append(sb, CSS);
            Append(sb, JS);
            Append(sb, CustomData);
            Append(sb, Required);
            Append(sb, IsReadOnly);
            Append(sb, AutoFocus);
            Append(sb, Visibility);
            Append(sb, Enabled);
            GetInherit(sb);

            sb.Append("/>");
            return sb.ToString();
        }

        /// <summary>
        /// Placeholder already holds the full placeholder="..." text or an empty string, so it is
        /// passed as-is.
        /// </summary>
        protected override void GetInherit(StringBuilder builder, params string[] properties)
        {
            base.GetInherit(builder, Placeholder);
        }
    }
}
