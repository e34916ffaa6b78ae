/*
 * Business event for a pressed product order button, which requires at least one response.
 * CreateBusinessEventType pairs the "Accounting/ProductOrderButtonPressed" ID with this class's
 * type in a new OzBusinessEventType.
 */
namespace Ozeki
{
    public class OzBusinessEvent_ProductOrderButtonPressed : OzBusinessEvent
    {
        public const string BusinessEventTypeID_Accounting_ProductOrderButtonPressed = "Accounting/ProductOrderButtonPressed";
        public OzBusinessEvent_ProductOrderButtonPressed()
        {
            BusinessEventResponseMode = OzBusinessEventResponseMode.AtLeastOneResponseIsRequired;
        }

        public static OzBusinessEventType CreateBusinessEventType()
        {
            OzBusinessEventType t = new OzBusinessEventType();
            t.ID = BusinessEventTypeID_Accounting_ProductOrderButtonPressed;
            t.T = typeof(OzBusinessEvent_ProductOrderButtonPressed);
            return t;
        }

    }



}
