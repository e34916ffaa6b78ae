using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// Rules the SMS Gateway app (108) and its credits (090) rest on.
/// </summary>
public class SmsGatewayRulesTests
{
    [Fact]
    public void AUserWithOneCreditSendsOneMessageAndTheSecondIsStopped()
    {
        var user = new OzC_HttpUser { Username = "credits" + Guid.NewGuid().ToString("N")[..6] };
        user.ID = user.NameAtDomain;
        user.InitPowers();
        var credits = (OzPowerCredits)user.CreatePower(typeof(OzPowerCredits));
        try
        {
            credits.AddCredits("admin", 1);

            user.Msg.Out(new OzMessageDeliveryTask(new OzMessage(user.ID, "+36209999999", null, "+36201111111", "first")), false);
            user.Msg.Out(new OzMessageDeliveryTask(new OzMessage(user.ID, "+36209999999", null, "+36201111111", "second")), false);

            // Only the first reached routing; the balance is spent.
            Assert.Equal(1, user.Msg.QueuedCount);
            Assert.Equal(0, credits.GetCreditCount());
        }
        finally
        {
            try { Directory.Delete(user.PowerHost.DataDir, true); } catch { }
        }
    }

    [Fact]
    public void AnAdministratorAddsTheCreditsPowerToAStandardUserOnItsPowersTab()
    {
        // The power types as at the program's start: the communication feature's, the chat
        // feature's (069, the chat powers under their own selector) and the SMS Gateway's.
        OzFeatureCommunication.RegisterPowerTypes();
        typeof(OzFeatureP2P).GetMethod("DoRegisterTypes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(OzFeatureP2P.Instance, null);
        new Loader_SMSGateway().CreateTypes(null);
        var user = new OzC_UserStandard { Name = "credits" + Guid.NewGuid().ToString("N")[..6] };
        user.ID = user.Name;
        user.InitPowers();
        try
        {
            OzProvidedTabPage powers = user.PowerHost.GetPower<OzPowerPowerSelector>().GetTabs(null).Single(t => t.Label == "Powers");
            var selector = (OzTypeSelector)powers.GPC;
            Assert.Contains(typeof(OzPowerCredits), selector.RegisteredTypeList);

            // What choosing "Credits" on the tab does.
            typeof(OzTypeSelector).GetMethod("CallOnTypeSelected", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(selector, new object[] { new OzTypeArgs(typeof(OzPowerCredits)) });

            Assert.Contains(user.PowerHost.GetPower<OzPowerCredits>().GetTabs(null), t => t.Label == "Credits");
        }
        finally
        {
            try { Directory.Delete(user.PowerHost.DataDir, true); } catch { }
        }
    }

    [Fact]
    public void AutomaticTopUpsFallOnTheStartOfTheNextDayWeekOrMonth()
    {
        var credits = new OzPowerCredits { TopupConfig = new OzTopupConfig(), LastTopupDate = new DateTime(2026, 3, 18, 15, 30, 0) }; // a Wednesday

        credits.TopupConfig.TopupPeriod = OzEnum_TopupPeriod.Daily;
        Assert.Equal(new DateTime(2026, 3, 19), credits.GetNextTopup());
        credits.TopupConfig.TopupPeriod = OzEnum_TopupPeriod.Weekly;
        Assert.Equal(new DateTime(2026, 3, 23), credits.GetNextTopup());
        credits.TopupConfig.TopupPeriod = OzEnum_TopupPeriod.Fortnightly;
        Assert.Equal(new DateTime(2026, 3, 30), credits.GetNextTopup());
        credits.TopupConfig.TopupPeriod = OzEnum_TopupPeriod.Monthly;
        Assert.Equal(new DateTime(2026, 4, 1), credits.GetNextTopup());
        credits.TopupConfig.TopupPeriod = OzEnum_TopupPeriod.Disabled;
        Assert.Equal("Disabled", credits.GetNextTopupDate());
    }
}
