/*
 * Collects payment for the order held in the task context. DoExecute fails at once when
 * Context.Data holds no OzOrder under "Order". Otherwise it hands the order to a background CPU
 * job and returns DelayedExecution, so the job reports the outcome later. The job looks up the
 * product by the basket item's ChargeInfo, picks a payment option and builds a payment order for
 * the basket item's currency and price. It reports failures through ErrorMessage, ExecutionResult
 * and CallOnTaskFailed.
 */
using System.Linq;
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzBP_CollectPayment : OzTask
    {

        protected override OzTaskExecutionMode DoExecute()
        {
            // The as cast turns a value of another type into null, which takes the same failure
            // path as a missing order.
            OzOrder order = Context.Data["Order"] as OzOrder;
            if (order == null)
            {
                ErrorMessage = "Could not find order";
                ExecutionResult = OzTaskExecutionResult.Failed;
                // Failing before scheduling reports the result synchronously, as Completed with a
                // Failed result.
                return OzTaskExecutionMode.Completed;
            }
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzBP_CollectPayment/DoExecute", () =>
            {
                collectPaymentInBackGround(order);
            });
            return OzTaskExecutionMode.DelayedExecution;
        }

        private void collectPaymentInBackGround(OzOrder order)
        {
            string productGuid = order.BasketItem.ChargeInfo;
            OzProduct product = OzProductForInstallManager.Instance[productGuid];
            if (product == null)
            {
                ErrorMessage = "Could not find product to complete payment";
                // In the background path the result is set and CallOnTaskFailed notifies
                // listeners, since DoExecute has already returned.
                ExecutionResult = OzTaskExecutionResult.Failed;
                CallOnTaskFailed();
                return;
            }
            string[] pom = product.ProductHeader.PaymentOptionTypes;
            OzPaymentOption pmethod = GetSelectedPaymentOptionFromCustomer(pom);
            if (pmethod == null)
            {
                ErrorMessage = "Could not agree on a payment method in order to complete payment";
                ExecutionResult = OzTaskExecutionResult.Failed;
                CallOnTaskFailed();
                return;
            }
            OzPrice sum = new OzPrice(order.BasketItem.PriceCurrency, order.BasketItem.PriceValue);
            OzPaymentOrder po = new OzPaymentOrder();
            po.ShortReferenceChar40 = "ProductName";
            po.LongReferenceChar255 = "ProductDescription";
            po.Sum = sum;
        }

        private OzPaymentOption GetSelectedPaymentOptionFromCustomer(string[] availablePaymentOptionsForProduct)
        {
            //If no payment methods are defined: all payment methods are available
            if (availablePaymentOptionsForProduct == null || availablePaymentOptionsForProduct.Length == 0)
            {
                availablePaymentOptionsForProduct = listAllPaymentOptions();
            }

            return null;
        }

        /// <summary>
        /// Returns the type names of every OzPaymentOption subclass found across the loaded
        /// assemblies.
        /// </summary>
        private string[] listAllPaymentOptions()
        {
            // The true argument is passed straight to OzReflection; only each type's short Name is
            // kept, without its namespace.
            Type[] pomtypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzPaymentOption), true);
            List<string> ltypes = new List<string>();
            foreach (Type t in pomtypes)
            {
                ltypes.Add(t.Name.ToString());
            }
            return ltypes.ToArray();
        }
    }
}
