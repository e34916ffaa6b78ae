/*
 * Checks that the text form parses as an int, optionally within an inclusive Min to Max range.
 */
namespace Ozeki
{
    public class OzValidator_Numeric : OzValidator
    {
        public int Min { get; set; }
        public int Max { get; set; }

        public override string ShortDescription { get { return "Bad numeric value."; } }
        public override string LongDescription { get { return "Please give a value between " + Min + " and " + Max + "."; } }

        public OzValidator_Numeric(int min = 0, int max = 0)
        {
            Min = min;
            Max = max;
        }

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            int value;
            bool numeric = int.TryParse(param.ToString(), out value);
            // Min and Max both zero, the constructor default, means no range check: any parsable
            // int passes, including negatives.
            if (Min == 0 && Max == 0)
                return numeric;
            else
            {
                // Bounds are inclusive: with Min 1 and Max 10, "10" passes, while "11" or "abc"
                // fail.
                if (!numeric || (value < Min) || (value > Max))
                    return false;
                else
                    return true;
            }
        }
    }
}
