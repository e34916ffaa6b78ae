/*
 * Static checks over a dependency container that SetContainer must store first, together with the
 * logger that Check writes to. CheckCalls empties call containers that still hold entries, and
 * Check logs each cached container checker that is not cleared.
 */
using Ozeki.Common;
using Ozeki.VoIP;

namespace Ozeki.VoIP;

public class ContainerChecker
{
    private static DependencyContainer _container;
    private static Ozeki.Common.ILog _logger;

    public static void SetContainer(DependencyContainer container)
    {
        _container = container;
        _logger = LogManager.GetLogger("");
    }

    public static bool CheckCalls()
    {
        var foundCalls = false;
        var checkers = _container.ResolveAll<ICallContainerChecker>();
        foreach (var checker in checkers)
        {
            // A count of zero or below is treated as empty and left alone.
            if (checker.Count <= 0)
                continue;
            foundCalls = true;
            checker.Clear();         
        }

        // True only if every checker was already empty: counts 0 and 3 clear the second checker
        // and return false.
        return !foundCalls;
    }

    public static void Check()
    {
        // Before SetContainer has run, Check does nothing.
        if (_container == null)
            return;
        var cache = _container.GetObjectCache();
        foreach (var o in cache)
        {
            var checker = o as IContainerChecker;
            if (checker == null)
                continue;
            if (checker.IsCleared())
                continue;
            LogManager.LogWithCode(_logger, 0, string.Format("Container is not empty: " + checker.GetType()));
        }
    }
}
