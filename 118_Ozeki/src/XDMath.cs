/*
 * A static holder whose only member is a public log source named Math.
 */
namespace Ozeki
{
    public static class XDMath
    {
        #region FIELDS
        public static OzLogSource LogSource = OzLogSource.Create("Math");
        #endregion
    }
}
