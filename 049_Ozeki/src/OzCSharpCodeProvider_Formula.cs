using System.Text;

namespace Ozeki
{
    /// <summary>
    /// This class provides functions to compile and run C# code on messaging formula
    /// The code must contain a function with this return type: public static string Execute(OzMessage msg)
    /// </summary>
    public class OzCSharpCodeProvider_Formula : OzCSharpCodeProvider
    {
        /// <summary>
        /// Wraps the formula body as the static method Execute(OzMessage msg) that RunCode looks
        /// up; the body must return a string.
        /// </summary>
        const string PRE_STR = @"namespace SolvaVexProviderNamespace{public class SolvaVexProviderClass{public static string Execute(OzMessage msg){";
        const string POST_STR = @"}}}";

        public override string BuildCode(string contentCode)
        {
            var codeBuilder = new StringBuilder();
            // Each using becomes "using X;" on one line; all of them must come before the
            // namespace.
            foreach(var us in usings)
            {
                codeBuilder.Append("using ");
                codeBuilder.Append(us);
                codeBuilder.Append(";");
            }
            codeBuilder.Append(PRE_STR);
            codeBuilder.Append(base.BuildCode(contentCode));
            codeBuilder.Append(POST_STR);
            return codeBuilder.ToString();
        }
    }
}
