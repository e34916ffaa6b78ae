namespace Ozeki
{
    /// <summary>
    /// The page shown alone when the product's licence has expired: the expired notice with the
    /// link to the activation form.
    /// </summary>
    public class Page_ProductExpired : OzGPC_List
    {
        public Page_ProductExpired()
        {
            Add(new OzGPC_ProductExpired());
        }
    }
}
