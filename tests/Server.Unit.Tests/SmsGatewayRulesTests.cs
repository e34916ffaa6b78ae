using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// Rules the SMS Gateway app (108) and its credits (090) rest on.
/// </summary>
public class SmsGatewayRulesTests
{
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
