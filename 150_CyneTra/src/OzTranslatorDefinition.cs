/*
 * Declares the check signature: it takes an OzValueProperties and returns whether the value
 * passes.
 */
namespace CyneTra
{
    public delegate bool OzValueCheckType(OzValueProperties valueProp);
}
