/*
 * Accepts a bare file name: it must construct as a FileInfo and contain none of the characters
 * listed in LongDescriptionMessage.
 */
namespace Ozeki
{
    public class OzValidator_FileName : OzValidator
    {
        public static string LongDescriptionMessage = "A filename cannot contain any of the following characters:\\ / : * ? \" < > |";

        public override string LongDescription => LongDescriptionMessage;
        public override string ShortDescription => "Invalid filename";

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            return IsValidFileName(param.ToString());
        }

        /// <summary>
        /// Every failure path returns false rather than throwing, since the outer catch also covers
        /// the character checks.
        /// </summary>
        public static bool IsValidFileName(string value)
        {
            try
            {
                // An empty string makes the FileInfo constructor throw and so fails here; the
                // object is discarded and the file need not exist, so "a.txt" passes.
                try
                {
                    _ = new FileInfo(value);
                }
                catch
                {
                    return false;
                }
                // Separators and the other characters named in LongDescriptionMessage are refused so that the value is a bare name rather than a path.
                // "dir/a.txt" fails.
                if (value.Contains("/") || value.Contains("\\") || value.IndexOfAny(new[] { ':', '*', '?', '"', '<', '>', '|' }) >= 0)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
