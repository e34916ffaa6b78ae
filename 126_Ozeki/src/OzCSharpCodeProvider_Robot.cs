/*
 * Code provider for robot scripts that puts a using directive for each namespace in f2usings,
 * which starts with only Ozeki, ahead of the code the base provider builds.
 */
using System.Collections.Generic;
using System.Text;

namespace Ozeki
{
    public class OzCSharpCodeProvider_Robot : OzCSharpCodeProvider
    {
        protected static List<string> f2usings = new List<string>(new [] { "Ozeki"} );

        public override string BuildCode(string contentCode)
        {
            StringBuilder header = new StringBuilder();
            foreach (var u in f2usings)
            {
                header.Append("using ");
                header.Append(u);
                header.AppendLine(";");
            }
            header.Append(base.BuildCode(contentCode));
            return header.ToString();
        }
    }
}
