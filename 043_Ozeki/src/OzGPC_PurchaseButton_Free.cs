namespace Ozeki
{
    /// <summary>
    /// Purchase button that only sets its label; it adds no click handling of its own.
    /// </summary>
    public class OzGPC_PurchaseButton_Free : OzGPC_PurchaseButton
    {
        
        public OzGPC_PurchaseButton_Free():base()
        {
            Label = "Get it free";
        }
    }
}
