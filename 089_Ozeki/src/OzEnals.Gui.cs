/*
 * Three-state flag in one byte; its default value is True, not Undefined.
 */
namespace Ozeki
{
	public enum OzEnum_TrueFalseUndefined : byte
    {
        True,
        False,
        Undefined
    }
}
