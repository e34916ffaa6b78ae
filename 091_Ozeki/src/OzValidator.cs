/*
 * Base of the validators: callers use IsValid, which runs the overridable Validation and turns any
 * exception it throws into a false result with an "Invalid input data." message holding the
 * exception text.
 */
using System;

namespace Ozeki
{
    public class OzValidator
    {
        public virtual string LongDescription
        {
            get { return string.Empty; }
        }

        public virtual string ShortDescription
        {
            get { return string.Empty; }
        }

        public object? Object = null;

        public bool IsValid(OzHttpRequestParams request, object? sender, object? param, out string errorMessage)
        {
            try
            {
                return Validation(request, sender, param, out errorMessage);
            }
            catch (Exception ex)
            {
                errorMessage = "Invalid input data. (" + ex.Message + ")";
                return false;
            }
        }

        // This method should be overridden in inherited classes
        protected virtual bool Validation(OzHttpRequestParams request, object? sender, object? param, out string? errorMessage)
        {
            // Without an override, every value is rejected with an empty message.
            errorMessage = "";
            return false;
        }

    }
}
