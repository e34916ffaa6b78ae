/*
 * A password box whose stored Value is never written into the rendered page but is kept for posts.
 * SetValue ignores null and empty values. TryParse falls back to the stored Value when the
 * submitted text is empty. Index blanks Value only while the base class renders, so an untouched
 * field still parses to the old password.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;

namespace Ozeki
{
    public class OzGPC_PasswordEditorSimple : OzGPC_PasswordBox
    {
        public OzGPC_PasswordEditorSimple()
            : base()
        {

        }
        /// <summary>
        /// A call with no arguments binds to the parameterless constructor, not to this one with
        /// its default.
        /// </summary>
        public OzGPC_PasswordEditorSimple(string placeholder = "")
            :this()
        {
            Placeholder = placeholder;
        }
        public override void SetValue(object value)
        {
            if (value is string)
            {
                string v = value as string;
                if (!string.IsNullOrEmpty(v))
                    Value = v;
            }
        }
        public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            if (string.IsNullOrEmpty(from))
                from = Value;
            return base.TryParse(request, sender, from, out to);
        }
        /// <summary>
        /// Value is restored after rendering, so TryParse can still fall back to it on the next
        /// post.
        /// </summary>
        public override OzHttpRespPage Index(OzHttpRequestParams r)
        {
            var temp = Value;
            Value = string.Empty;
            var result = base.Index(r);
            Value = temp;
            return result;
        }
    }
}
