namespace Ozeki
{
    public class OzRandomProvider_Linux : OzRandomProviderBouncy
    {
        public static void TakeOver()
        {
            OzRandomProvider.SetInstance(new OzRandomProvider_Linux());
        }
    }
}
