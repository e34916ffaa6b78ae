using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

[Collection("Connection manager")]
public class MessagingRulesTests
{
    // The program's managers are singletons kept on disk; the tests build private, in-memory ones.
    static T NewManager<T>() => (T)Activator.CreateInstance(typeof(T), nonPublic: true);

    [Fact]
    public void RouterAppliesRuleSourcesConditionsActionsAndModifiers()
    {
        var alice = new OzC { Name = "alice" };
        var bob = new OzC { Name = "bob" };
        var carol = new OzC { Name = "carol" };

        // Any -> alice would send alice's messages back to her: the router must pass over it.
        var backToSender = new OzRoutingRule("back", new OzC_Any { Name = "Any" }, alice, OzRoutingAction.Move, false, false);
        var otherSource = new OzRoutingRule("other", bob, carol, OzRoutingAction.Move, false, false);
        // Copy of urgent texts to bob; the From condition has no pattern, so it is not applied.
        var urgentCopy = new OzRoutingRule("urgent", alice, bob, OzRoutingAction.Copy, false, false);
        urgentCopy.ConditionManager.Add(new OzRoutingCondition_Text { ContentPattern = "/.*urgent.*/" });
        urgentCopy.ConditionManager.Add(new OzRoutingCondition_From());
        // Everything else moves to carol, one message a day per recipient.
        var limited = new OzRoutingRule("limited", alice, carol, OzRoutingAction.Move, false, false);
        limited.ModifierManager.Add(new OzRoutingModifier_MessageLimitByDest { To = "+100", MaxAllowed = 1 });

        var rules = NewManager<OzRoutingRuleManager>();
        rules.Add(new[] { backToSender, otherSource, urgentCopy, limited });
        OzRouter.UpdateCache(rules);

        var first = OzRouter.RouteMessage(alice, new OzMessageDeliveryTask(new OzMessage(alice.ID, "+1", null, "+100", "urgent: call me")));
        Assert.Equal(new[] { bob.ID, carol.ID }, first.Select(t => t.Message.ToConnection));
        Assert.Equal(new[] { OzRoutingAction.Copy, OzRoutingAction.Move }, first.Select(t => t.RoutingResult.Action));
        Assert.All(first, t => Assert.Equal(alice.ID, t.RoutingResult.FromConnectionID));

        // Not urgent, and over the limit for +100: the modifier rejects it and nothing is routed.
        var second = OzRouter.RouteMessage(alice, new OzMessageDeliveryTask(new OzMessage(alice.ID, "+1", null, "+100", "hello")));
        Assert.Empty(second);
    }

    // A message the rule's modifier rejects is dropped alone: the rule still routes the next one.
    [Fact]
    public void ARuleWhoseModifierRejectsOneMessageStillRoutesTheNextOne()
    {
        var alice = new OzC { Name = "alice" };
        var carol = new OzC { Name = "carol" };
        var limited = new OzRoutingRule("limited", alice, carol, OzRoutingAction.Move, false, false);
        limited.ModifierManager.Add(new OzRoutingModifier_MessageLimitByDest { MaxAllowed = 1 });
        var rules = NewManager<OzRoutingRuleManager>();
        rules.Add(limited);
        OzRouter.UpdateCache(rules);

        OzRouter.RouteMessage(alice, new OzMessageDeliveryTask(new OzMessage(alice.ID, "+1", null, "+100", "first")));
        Assert.Empty(OzRouter.RouteMessage(alice, new OzMessageDeliveryTask(new OzMessage(alice.ID, "+1", null, "+100", "second"))));

        var other = OzRouter.RouteMessage(alice, new OzMessageDeliveryTask(new OzMessage(alice.ID, "+1", null, "+200", "hello")));
        Assert.Equal(new[] { OzRoutingAction.Move }, other.Select(t => t.RoutingResult.Action));
    }

    // The caller of a modifier learns what it decided for the message.
    [Fact]
    public void AModifierThatRefusesAMessageTellsItsCallerToDropIt()
    {
        var limit = new OzRoutingModifier_MessageLimitByDest { MaxAllowed = 0 };

        Assert.False(limit.DoProcess(new OzMessageDeliveryTask(new OzMessage("a@x", "b@x", "x")), out var result));
        Assert.Equal(OzRoutingModifier_ResultType.Drop, result);
    }

    [Fact]
    public void TimeOfDayConditionTakesAWindowOverMidnight()
    {
        var night = new OzRoutingCondition_TimeOfDay { NotBefore = DateTime.Today.AddHours(22), NotAfter = DateTime.Today.AddHours(2) };
        Assert.Equal("Time invertal: 22:00 - 02:00", night.ToString());
    }

    [Fact]
    public void SpeedLimitStillSpacesMessagesAfterItIsLoaded()
    {
        // 300 messages a minute: 200 ms between two messages.
        var stored = new OzRoutingModifier_MPM { MessagePerMinute = 300 };
        var loaded = (OzRoutingModifier_MPM)OzSerialize.Deserialize_Env_FromBytes(OzSerialize.Serialize_Env_ToBytes(stored), false, null, out _);
        var watch = System.Diagnostics.Stopwatch.StartNew();
        loaded.Process(new OzMessage("a@x", "b@x", "x"), out _);
        loaded.Process(new OzMessage("a@x", "b@x", "y"), out _);
        Assert.True(watch.ElapsedMilliseconds >= 150, watch.ElapsedMilliseconds + " ms");
    }

    [Fact]
    public void ConnectionManagerFindsConnectionsAndKeepsLockedOnes()
    {
        var connections = NewManager<OzConnectionManager>();
        var alice = new OzC { Name = "alice" };
        connections.Add(alice);

        Assert.Same(alice, connections["alice@localhost"]);
        // An address of another domain falls back to the local connection of that name.
        Assert.Same(alice, connections.GetConnectionAllowLocalhost("alice@example.com"));
        Assert.Null(connections.GetConnectionAllowLocalhost("nobody@example.com"));

        // A connection in use can be neither changed nor removed until its lock is released.
        var user = new object();
        alice.Lock(user, "in use");
        Assert.False(connections.MasterUpdate(alice));
        Assert.False(connections.Remove(alice, false));
        Assert.Same(alice, connections["alice@localhost"]);
        alice.UnLock(user);
        Assert.True(connections.Remove(alice, false));
        Assert.Null(connections["alice@localhost"]);
    }
}
