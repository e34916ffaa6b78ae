/*
 * Checks the sales business procedures and rules by running them in process. A product purchase
 * procedure has an identification task that waits on a client reply. A hub message starts the
 * procedures tied to a business event type. A payment collection task fails when there is no
 * order, and the card validator and payment options are checked by themselves. The procedure tests
 * run tasks through Execute and then read each task's ExecutionResult, while the event test
 * registers its types in shared singleton managers under a unique name.
 */
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

// The business engine (074, tasks of 088) running the sales part's procedures (043), and the
// sales rules: card numbers, payments.
public class BusinessSalesTests
{
    // The reply a customer's client sends back with the filled-in identification form.
    private static OzMessage FormReply(string name)
    {
        // The form travels serialized in the CONTENT parameter of a MANAGED_ITEM system message,
        // and the message's string form becomes the reply's text.
        var ms = new OzMessageSystem { Command = "MANAGED_ITEM" };
        ms.Params.TryAdd("CONTENT", OzSerialize.Serialize_Env(new OzBE_CustomerIdentificationForm { Name = name }));
        return new OzMessage { Text = ms.ToString() };
    }

    [Fact]
    public void PurchaseProcedureThanksOnlyAfterTheCustomerHasIdentifiedHimself()
    {
        var purchase = new OzBP_ProductPurchase();
        purchase.Execute();
        // The test relies on the procedure's task order: Tasks[0] identifies the customer and
        // Tasks[1] thanks.
        OzTask identify = purchase.Tasks[0], thank = purchase.Tasks[1];
        // Identifying waits for the form to come back; the next task has not run.
        Assert.Equal(OzTaskExecutionResult.ExecutionPending, identify.ExecutionResult);
        Assert.Equal(OzTaskExecutionResult.ExecutionResultNotAvailable, thank.ExecutionResult);

        ((IOzMessaging)identify).SendData(FormReply("Alice"), out _);

        // These checks run right after SendData with no wait, so the form must already be stored
        // under CustomerID and both tasks finished when that call returns.
        Assert.Equal("Alice", ((OzBE_CustomerIdentificationForm)purchase.Context.Data["CustomerID"]).Name);
        Assert.Equal(OzTaskExecutionResult.ExecutionSuccess, identify.ExecutionResult);
        Assert.Equal(OzTaskExecutionResult.ExecutionSuccess, thank.ExecutionResult);
    }

    [Fact]
    public void PurchaseProcedureGoesOnWhenTheCustomerIsAlreadyKnown()
    {
        var purchase = new OzBP_ProductPurchase();
        // With a form already stored under CustomerID, identification does not pend, and the
        // procedure carries straight on to the thank-you task.
        purchase.Context.Data["CustomerID"] = new OzBE_CustomerIdentificationForm { Name = "Alice" };
        purchase.Execute();
        Assert.Equal(OzTaskExecutionResult.ExecutionSuccess, purchase.Tasks[0].ExecutionResult);
        Assert.Equal(OzTaskExecutionResult.ExecutionSuccess, purchase.Tasks[1].ExecutionResult);
    }

    [Fact]
    public void AnEventMessageStartsItsProceduresOnceWhenTwoProcedureTypesWaitForIt()
    {
        // A unique name keeps this event type and its procedure types apart from anything other
        // tests or runs put into the shared singleton managers.
        string name = "Visit" + Guid.NewGuid().ToString("N");
        OzBusinessEventTypeManager.Instance.Add(new OzBusinessEventType { Name = name });
        OzBusinessProcedureTypeManager.Instance.Add(new OzBusinessProcedureType { Name = "Welcome" + name, TriggerEvent = name });
        OzBusinessProcedureTypeManager.Instance.Add(new OzBusinessProcedureType { Name = "Greet" + name, TriggerEvent = name });

        // The message text is the event type's name, and two procedure types share that name as
        // their trigger.
        OzBusinessHub.Instance.In(new OzMessageDeliveryTask { Message = new OzMessage { Text = name } });

        // Exactly one business event with this name must be recorded, even though two procedure
        // types wait for it.
        Assert.Single(OzBusinessEventManager.Instance.Select().Where(x => x.Name == name).Query());
    }

    [Fact]
    public void CollectingAPaymentWithoutAnOrderFailsAndEndsTheProcedure()
    {
        // A bare task list has no order in its context; collect runs first and thank second.
        var procedure = new OzTaskList();
        var collect = new OzBP_CollectPayment();
        var thank = new OzBP_SayThankYou();
        procedure.Tasks.Add(collect);
        procedure.Tasks.Add(thank);

        procedure.Execute();

        Assert.Equal(OzTaskExecutionResult.Failed, collect.ExecutionResult);
        Assert.Equal("Could not find order", collect.ErrorMessage);
        // The failure ends the list, so the thank-you task never runs and keeps its not-available
        // result.
        Assert.Equal(OzTaskExecutionResult.ExecutionResultNotAvailable, thank.ExecutionResult);
    }

    [Fact]
    public void CardNumberValidatorAcceptsAValidVisaAndRefusesABadChecksum()
    {
        var validator = new OzValidator_CreditCardNumber();
        // 4111111111111111 passes the checksum, and changing only the last digit to 2 breaks it;
        // the first two arguments are passed as null.
        Assert.True(validator.IsValid(null, null, "4111111111111111", out _));
        Assert.False(validator.IsValid(null, null, "4111111111111112", out string error));
        Assert.Equal("Card number is not correct.", error);
    }

    [Fact]
    public void NoPaymentOptionCollectsAPayment()
    {
        // Each option is given a 10 EUR order with no payment method selected, and each must fail
        // with the same error.
        foreach (OzPaymentOption option in new OzPaymentOption[] { new OzPaymentOption_BankCard(), new OzPaymentOption_PayPal(), new OzPaymentOption_WireTransfer() })
        {
            Assert.Equal(OzTaskExecutionResult.Failed, option.CollectPayment(new OzPaymentOrder { Sum = new OzPrice("EUR", 10) }, out string error));
            Assert.Equal("Payment method not selected", error);
        }
    }
}
