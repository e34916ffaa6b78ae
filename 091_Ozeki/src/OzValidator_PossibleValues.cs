/*
 * Accepts a value only if its text form is one of the stored strings, compared exactly and
 * case-sensitively: with "yes" and "no" stored, "Yes" fails, and an empty list rejects everything.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzValidator_PossibleValues : OzValidator
    {
        private List<string> _values;

        public List<string> PossibleValues
        {
            get
            {
                return _values;
            }
            set
            {
                // Null assignments are ignored, so PossibleValues is never null after
                // construction.
                if(value != null)
                {
                    _values = value;
                }
            }
        }

        public OzValidator_PossibleValues(List<string> values = null)
        {
            if(values == null)
            {
                values = new List<string>();
            }

            // The caller's list is kept by reference, not copied, so later changes to it change
            // what validates.
            PossibleValues = values;
        }

        public void Add(string value)
        {
            // Add skips duplicates, though a list passed in may already hold them.
            if (!PossibleValues.Contains(value))
            {
                PossibleValues.Add(value);
            }
        }

        public bool Remove(string value)
        {
            return PossibleValues.Remove(value);
        }

        public void Clear()
        {
            PossibleValues.Clear();
        }

        public override string LongDescription { get { return "Cannot be empty this value."; } }
        public override string ShortDescription { get { return "Value is empty."; } }
        
        protected override bool Validation(OzHttpRequestParams request, object? sender, object? param, out string? errorMessage)
        {
            errorMessage = "";

            string value = param.ToString();
            return PossibleValues.Contains(value);
        }
    }
}
