/*
 * Icon sizes by name. MediumIcon32 is 0, so default(OzOSIconSizeEnum) yields it, not SmallIcon16.
 */
namespace Ozeki
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Minor Code Smell", "S4487:Unread \"private\" fields should be removed", Justification = "<Pending>")]
    public enum OzOSIconSizeEnum : int
    {
        SmallIcon16 = 1,
        MediumIcon32 = 0,
        LargeIcon48 = 2,
        ExtraLargeIcon = 4
  }
}
