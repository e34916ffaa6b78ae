/*
 * Result of a value update: whether it succeeded and whether any property was actually changed.
 */
namespace Ozeki
{
    public struct OzValueUpdaterResult
    {
        public bool IsSuccess;

        public bool IsModified;

        public OzValueUpdaterResult(bool isSuccess, bool isModified)
        {
            IsSuccess = isSuccess;
            IsModified = isModified;
        }
    }
}
