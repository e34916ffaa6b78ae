/*
 * Chooses the destination connections for a message that came from a connection and returns one
 * delivery task per destination. RouteMessage gives the registered interceptors the first chance,
 * and if one claims the message its output skips all other routing. Otherwise a message that names
 * a connection in ToConnection goes straight there, and failing that the cached routing rules are
 * tried in order. Finally, empty ToConnection values are filled from the chosen connection, and
 * tasks routed back to their source are dropped. The interceptor list and the rule cache are
 * static and shared by every call.
 */
using System.Linq;

namespace Ozeki;

/// <summary>
/// Routes messages from connections into the delivery system of the application.
/// </summary>
public class OzRouter {
    /// <summary>
    /// Outcome of one rule in the table loop: Stop ends the loop, while Continue (a matched Copy
    /// rule) and Skip (no match) both move on to the next rule.
    /// </summary>
    enum ApplyRuleResults {
        Stop,
        Continue,
        Skip
    }

    /// <summary>
    /// Defines the mode for message routing operations.
    /// </summary>
    public enum MatchMode : byte {
        /// <summary>
        /// ForceDestination makes matchRule accept a rule without checking its source or
        /// conditions; the table loop always uses CheckConditions.
        /// </summary>
        ForceDestination,
        CheckConditions
    }

    static List<IOzRoutingInterceptor> RoutingInterceptors;

    /// <summary>
    /// Snapshot of fast copies of the rules. It is loaded on the first table lookup and replaced as
    /// a whole by UpdateCache, so rule edits reach routing only when UpdateCache runs again.
    /// </summary>
    static OzRoutingRule[] RoutingRuleCache;

    /// <summary>
    /// Creates the interceptor list before any method can lock on it or read its Count.
    /// </summary>
    static OzRouter() {
        createRoutingInterceptors();
    }

    /// <summary>
    /// Processes a message from a connection using the configured routing rules and returns the routed delivery tasks.
    /// </summary>
    public static List<OzMessageDeliveryTask> RouteMessage(OzC sender, OzMessageDeliveryTask task) {
        var routedMessages = new List<OzMessageDeliveryTask>();

        // When an interceptor returns true its results are final, and neither routeUsingTo nor the
        // rule table is consulted.
        if (Intercept(routedMessages, sender, task)) {
            updateRecipient(routedMessages);
            return filterSelfRoutedEnvelopes(sender, routedMessages);
        }

        var routingRequest = new OzRoutingRequest(sender, task, routedMessages);

        // A direct ToConnection match takes precedence over the rule table.
        if (!routeUsingTo(routingRequest)) {
            routeUsingRoutingTable(routingRequest);
        }

        updateRecipient(routedMessages);
        return filterSelfRoutedEnvelopes(sender, routedMessages);
    }

    static List<OzMessageDeliveryTask> filterSelfRoutedEnvelopes(OzC routingRequestByC, List<OzMessageDeliveryTask> envelopes) {
        var filteredEnvelopes = new List<OzMessageDeliveryTask>();

        foreach (var env in envelopes) {
            if (!isSelfRouted(routingRequestByC, env)) {
                filteredEnvelopes.Add(env);
            }
        }

        return filteredEnvelopes;
    }

    /// <summary>
    /// A task whose selected connection is the one it came from is noted in the message's delivery
    /// history and left out of the returned list.
    /// </summary>
    static bool isSelfRouted(OzC routingRequestByC, OzMessageDeliveryTask task) {
        var destination = task.RoutingResult.SelectedConnectionID;
        var source = task.RoutingResult.FromConnectionID;

        if (destination == source) {
            var message = "Message was routed back to sender. This message cannot be delivered based on the current routing rules";
            LogDeliveryHistoryEvent(routingRequestByC, task.Message, message);
            return true;
        }

        return false;
    }

    static void updateRecipient(List<OzMessageDeliveryTask> processedEnvelopes) {
        foreach (var routedEnvelope in processedEnvelopes) {
            // An existing ToConnection is kept; only an empty one takes the ID of the connection
            // the message was routed through.
            if (string.IsNullOrEmpty(routedEnvelope.Message.ToConnection)) {
                routedEnvelope.Message.ToConnection = routedEnvelope.RoutingResult.ThroughConnectionID;
            }
        }
    }

    /// <summary>
    /// The note always goes into the message's delivery history; the debug log entry can be turned
    /// off.
    /// </summary>
    static void LogDeliveryHistoryEvent(OzC conn, OzMessage env, string message, bool logToSyslog = true) {
        if (logToSyslog) {
            OzLogger.Log(conn.M.LogSource, LogLevel.Debug, $"{message} ({env.ToString()})");
        }

        env.AddToDeliveryHistory(message);
    }

    static void createRoutingInterceptors() {
        RoutingInterceptors = [];
    }

    /// <summary>
    /// Adds a routing interceptor to the collection of interceptors that can modify message routing behavior.
    /// </summary>
    public static void AddRoutingInterceptor(IOzRoutingInterceptor interceptor) {
        lock (RoutingInterceptors) {
            RoutingInterceptors.Add(interceptor);
        }
    }

    /// <summary>
    /// Removes the specified routing interceptor from the collection of interceptors.
    /// </summary>
    public static void RemoveRoutingInterceptor(IOzRoutingInterceptor interceptor) {
        lock (RoutingInterceptors) {
            RoutingInterceptors.Remove(interceptor);
        }
    }

    /// <summary>
    /// Applies each registered routing interceptor to a delivery task and collects any resulting routed message envelopes.
    /// </summary>
    public static bool Intercept(List<OzMessageDeliveryTask> routedMessages, OzC sender, OzMessageDeliveryTask task) {
        // Returns without locking when nothing is registered. The lock is held while the
        // interceptors run, so Add and Remove wait for the pass to finish.
        if (RoutingInterceptors.Count == 0) {
            return false;
        }

        lock (RoutingInterceptors) {
            foreach (var interceptor in RoutingInterceptors) {
                if (interceptor.Intercept(routedMessages, sender, task)) {
                    return true;
                }
            }
        }

        return false;
    }

    static bool routeUsingRoutingTable(OzRoutingRequest routingRequest) {
        if (RoutingRuleCache == null) {
            UpdateCache(OzRoutingRuleManager.Instance);
        }

        // Rules are tried in cache order. For example, a matching Copy rule adds a forked task and
        // the loop goes on, while the first matching rule with any other action ends the loop.
        foreach (var rule in RoutingRuleCache) {
            var r = new OzRoutingMatchRequest(
                routingRequest: routingRequest,
                destination: rule.Destination,
                rule: rule,
                OzRouter.MatchMode.CheckConditions
            );

            var result = applyRule(r);

            if (result == ApplyRuleResults.Stop) {
                break;
            }
        }

        return routingRequest.ProcessedEnvelopes.Count > 0;
    }

    static ApplyRuleResults applyRule(OzRoutingMatchRequest r) {
        if (!matchRule(r)) {
            return ApplyRuleResults.Skip;
        }

        var routedEnv = getEnvelopeToRoute(r);

        prepareRoutingResult(r, routedEnv);
        applyProcessingChain(r, routedEnv);

        // Every matched action except Copy, Drop included, ends the table search.
        if (r.Rule.RoutingAction == OzRoutingAction.Copy) {
            return ApplyRuleResults.Continue;
        }

        return ApplyRuleResults.Stop;
    }

    static OzMessageDeliveryTask getEnvelopeToRoute(OzRoutingMatchRequest r) {
        // Only a non-Copy rule that produces the first envelope gets the original task. A Copy
        // rule, or any rule after an earlier match, gets a new task built around a forked message.
        if (r.Rule.RoutingAction != OzRoutingAction.Copy && r.RoutingRequest.ProcessedEnvelopes.Count == 0) {
            return r.RoutingRequest.Task;
        }
        else {
            return new OzMessageDeliveryTask(r.RoutingRequest.Task.Message.M.Fork() as OzMessage);
        }
    }

    static void prepareRoutingResult(OzRoutingMatchRequest r, OzMessageDeliveryTask routedEnv) {
        setRoutingActionFromRule(r, routedEnv);
        routedEnv.RoutingResult.Routed = true;
        routedEnv.RoutingResult.RuleID = r.Rule.ID;
        routedEnv.RoutingResult.RuleName = r.Rule.Name;
        routedEnv.RoutingResult.From = r.RoutingRequest.Sender;
        routedEnv.RoutingResult.Through = r.Rule.Destination;
        routedEnv.RoutingResult.Selected = r.Rule.Destination;
    }

    static void setRoutingActionFromRule(OzRoutingMatchRequest r, OzMessageDeliveryTask routedEnv) {
        // A rule without a destination connection still produces an envelope, marked Drop, and the
        // note is logged on the original task's message.
        if (r.Rule.Destination == null) {
            var message = $"Routing action changed to DROP, because the destaination connection was not found. {r.Rule.ToString()}";
            LogDeliveryHistoryEvent(r.RoutingRequest.Sender, r.RoutingRequest.Task.Message, message);

            routedEnv.RoutingResult.Action = OzRoutingAction.Drop;
            return;
        }

        routedEnv.RoutingResult.Action = r.Rule != null
            ? r.Rule.RoutingAction
            : OzRoutingAction.Move;
    }

    static bool matchRule(OzRoutingMatchRequest r) {
        // ForceDestination requests skip every source and condition check.
        if (r.Mode != OzRouter.MatchMode.CheckConditions) {
            return true;
        }

        if (!matchSource(r)) {
            return false;
        }

        if (!r.Rule.MatchingConditions(r.RoutingRequest.Task.Message)) {
            return false;
        }

        return true;
    }

    static bool matchSource(OzRoutingMatchRequest r) {
        if (r.Rule.Source == null) {
            return false;
        }

        // A rule with a specific source matches only messages from that exact connection, and no
        // further source checks are made.
        if (!r.Rule.Source.ID.StartsWith("Any") && r.Rule.Source.ID != r.RoutingRequest.Sender.ID) {
            return false;
        }

        if (!r.Rule.Source.ID.StartsWith("Any")) {
            return true;
        }

        // For Any sources, the rule needs a destination other than the sender. For example, a rule
        // from Any to connection X ignores messages that arrive from X, and an OzC_AnyFiltered
        // source must also accept the sender.
        if (r.Rule.Destination == null) {
            return false;
        }

        if (r.Rule.Destination.ID == r.RoutingRequest.Sender.ID) {
            return false;
        }

        if ((r.Rule.Source is OzC_AnyFiltered src)) {
            if (!src.Match(r.RoutingRequest.Sender)) {
                return false;
            }
        }

        return true;
    }

    static void applyProcessingChain(OzRoutingMatchRequest r, OzMessageDeliveryTask routedEnv) {
        // A matched Drop rule adds no envelope but still stops the table loop, so the table yields
        // nothing for that message. The test reads the rule's action, not the envelope's, so an
        // envelope marked Drop for a missing destination still continues on here.
        if (r.Rule == null || r.Rule.RoutingAction == OzRoutingAction.Drop) {
            return;
        }

        // A failed Modify drops this envelope only; the rule and later messages routed by it are
        // left as they are.
        if (r.Rule.Modify(routedEnv.Message) != OzRoutingModifier_ResultType.Accept) {
            routedEnv.RoutingResult.Action = OzRoutingAction.Drop;
            return;
        }

        addToProcessedEnvelopes(r.RoutingRequest, routedEnv);
    }

    static void addToProcessedEnvelopes(OzRoutingRequest r, OzMessageDeliveryTask routedEnv) {
        // The first envelope is stored as given, and later ones are stored as forks with new task
        // and message IDs. For example, two matching Copy rules give two entries, where the second
        // is a fork of its already forked task.
        if (r.ProcessedEnvelopes.Count == 0) {
            r.ProcessedEnvelopes.Add(routedEnv);
        }
        else {
            var forkedEnvelope = routedEnv.Fork();
            forkedEnvelope.CreateNewID();
            forkedEnvelope.Message.CreateNewID();

            r.ProcessedEnvelopes.Add(forkedEnvelope);
        }
    }

    /// <summary>
    /// Updates the routing rule cache with the latest rules from the specified routing rule manager.
    /// </summary>
    public static void UpdateCache(OzRoutingRuleManager ruleManager) {
        // Every rule from the manager is copied with GetFastCopy, and the array is swapped in with
        // one assignment, so a table loop that is already running keeps iterating the old array.
        var rules = ruleManager.Select().Query();

        var localRules = new List<OzRoutingRule>();

        foreach (var originalRule in rules) {
            var ruleCopy = originalRule.GetFastCopy();
            localRules.Add(ruleCopy);
        }

        RoutingRuleCache = localRules.ToArray();
    }

    static bool routeUsingPreferredRouteTag(OzRoutingRequest routingRequest) {
        if (routingRequest.Task.Message == null) {
            return false;
        }

        var routeName = routingRequest.Task.Message.Tags.GetTag("ToConnection");

        if (string.IsNullOrEmpty(routeName)) {
            return false;
        }

        try {
            if (routeUsingPreferredRouteTag_RoutingTable(routingRequest, routeName)) {
                return true;
            }

            if (routeUsingPreferredRouteTag_ConnectionNames(routingRequest, routeName)) {
                return true;
            }
        }
        catch (Exception e) {
            LogDeliveryHistoryEvent(routingRequest.Sender, routingRequest.Task.Message, $"Could not use preferred route tag.{e.Message}");
        }

        return false;
    }

    static bool routeUsingPreferredRouteTag_RoutingTable(OzRoutingRequest routingRequest, string routeName) {
        var routingRule = OzRoutingRuleManager.Instance.FirstOrDefault(x => x.Name.Equals(routeName, StringComparison.InvariantCultureIgnoreCase));

        if (routingRule == null) {
            return false;
        }

        var r = new OzRoutingMatchRequest(
            routingRequest: routingRequest,
            destination: routingRule.Destination,
            rule: routingRule,
            OzRouter.MatchMode.ForceDestination
        );

        var _ = applyRule(r);

        LogDeliveryHistoryEvent(routingRequest.Sender, routingRequest.Task.Message, $"The prefered route tag '{routeName}' matches the route '{routingRule.Name}'. This route is applied.", logToSyslog: false);

        return true;
    }

    static bool routeUsingPreferredRouteTag_ConnectionNames(OzRoutingRequest routingRequest, string tag) {
        var connections = OzMessageDeliveryEngine.Instance.DestinationCache;

        // The name is used as a key into the delivery engine's destination cache; an unknown name
        // returns false so the caller can fall back.
        if (!connections.ContainsKey(tag)) {
            return false;
        }

        var connection = connections[tag];

        // A one-off rule named after the tag carries the destination. The routing steps below are
        // called directly instead of through applyRule, so no conditions are checked and the
        // rule's Modify never runs.
        var rule = createOneTimeRule(tag, routingRequest.Sender, connection);

        var r = new OzRoutingMatchRequest(
            routingRequest: routingRequest,
            destination: connection,
            rule: rule,
            OzRouter.MatchMode.ForceDestination
        );

        var routedEnv = getEnvelopeToRoute(r);

        prepareRoutingResult(r, routedEnv);

        addToProcessedEnvelopes(routingRequest, routedEnv);

        return true;
    }

    static OzRoutingRule createOneTimeRule(string tag, OzC src, OzC dest) {
        var rule = new OzRoutingRule(src, dest, true, true) {
            Name = $"Direct ({tag})"
        };
        return rule;
    }

    static bool routeUsingTo(OzRoutingRequest routingRequest) {
        if (routingRequest.Task.Message == null || String.IsNullOrEmpty(routingRequest.Task.Message.ToConnection)) {
            return false;
        }

        var toConnection = routingRequest.Task.Message.ToConnection.ToString();

        if (String.IsNullOrEmpty(toConnection)) {
            return false;
        }

        try {
            if (routeUsingPreferredRouteTag_ConnectionNames(routingRequest, toConnection)) {
                return true;
            }
        }
        catch (Exception e) {
            // An exception during the direct lookup is noted in the delivery history and counted
            // as not routed, so RouteMessage goes on to the rule table.
            LogDeliveryHistoryEvent(routingRequest.Sender, routingRequest.Task.Message, "Could not use recipient tag to select route." + e.Message);
        }

        return false;
    }
}
