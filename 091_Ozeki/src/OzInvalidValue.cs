/*
 * Records one failed validation: the validator that rejected the value, the field name, and an
 * optional message; the two-argument constructor leaves ErrorMessage null.
 */
namespace Ozeki
{
    public class OzInvalidValue
    {
        public string? Name;
        public string? ErrorMessage;
        public OzValidator? Validator;

        public OzInvalidValue(OzValidator validator, string name)
        {
            Validator = validator;
            Name = name;
        }

        public OzInvalidValue(OzValidator validator, string name, string errorMessage)
        {
            Validator = validator;
            Name = name;
            ErrorMessage = errorMessage;
        }
    }
}
