namespace Ozeki
{
    /// <summary>
    /// What a second start of the program asks the running one (the wParam of its window message):
    /// show its window, or just tell that a second instance was attempted.
    /// </summary>
    public enum OzWmSecondInstanceWParam
    {
        SECOND_INSTANCE = 0,
        SHOW_WINDOW = 1
    }
}
