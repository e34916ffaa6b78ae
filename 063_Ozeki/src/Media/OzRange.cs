/*
 * Float min and max pair with public setters and no validation.
 */
namespace Ozeki.Media
{
    public class OzRange
    {
        public float Max { get; set; }
        public float Min { get; set; }

        public OzRange(float min, float max)
        {
            Min = min;
            Max = max;
        }
    }
}
