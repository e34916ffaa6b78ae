/*
 * Holds password rule settings: a minimum length defaulting to 5 and four character-class
 * requirement flags that are off by default.
 */
namespace Ozeki
{
    public class OzPasswordPolicy
    {
        public int AtLeastCharacters { get; set; }
        public bool Digit { get; set; }
        public bool LowerLetter { get; set; }
        public bool UpperLetter { get; set; }
        public bool Symbol { get; set; }

        public OzPasswordPolicy()
        {
            AtLeastCharacters = 5;
            Digit = false;
            LowerLetter = false;
            UpperLetter = false;
            Symbol = false;
        }
    }
}
