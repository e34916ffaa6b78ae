/*
 * Accepts a value naming an existing file or directory, with AllowEmpty deciding whether a null or
 * empty value also passes.
 */
namespace Ozeki
{
    public class OzValidator_Path : OzValidator
    {
        private bool AllowEmpty;
        public override string LongDescription { get { return "The file or directory is not exist on the given path."; } }
        public override string ShortDescription { get { return "Invalid path!"; } }

        public OzValidator_Path()
            : this(false)
        {

        }

        public OzValidator_Path(bool allowEmpty)
        {
            AllowEmpty = allowEmpty;
        }

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            try
            {
                // A null param is decided by AllowEmpty alone, before ToString would be called on
                // it.
                if (param == null)
                {
                    if (AllowEmpty)
                    {
                        return true;
                    }

                    return false;
                }

                string value = param.ToString();

                if (AllowEmpty && string.IsNullOrEmpty(value))
                {
                    return true;
                }

                // Relative paths resolve against the process's current directory; directory
                // existence is checked first, then file existence.
                return new System.IO.DirectoryInfo(value).Exists || new System.IO.FileInfo(value).Exists;
            }
            catch (Exception)
            {
                // Any exception while building or checking the path, such as one caused by invalid
                // path characters, gives false.
                return false;
            }
        }
    }
}
