/*
 * Holds a mutable bool in a class so it can be shared by reference.
 */
namespace Ozeki
{
    public class OzRefBool
    {
        public bool Value;

        public OzRefBool()
        {
            Value = false;
        }
    }

}
