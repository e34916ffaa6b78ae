namespace Ozeki
{
    /// <summary>
    /// A command line whose first piece (quoted if it holds spaces) names an existing file; the
    /// arguments after it are not checked.
    /// </summary>
    public class OzValidator_FilePathWithArg : OzValidator
    {
        public override string LongDescription { get { return "The file does not exist on the given path."; } }
        public override string ShortDescription { get { return "Invalid path!"; } }

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            if (param == null)
            {
                return false;
            }

            string[] exeAndArgs = CyneTraStrings.ParseArguments(param.ToString(), 1);
            if (exeAndArgs.Length < 1)
            {
                return false;
            }

            try
            {
                return new System.IO.FileInfo(exeAndArgs[0].Trim('"')).Exists;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
