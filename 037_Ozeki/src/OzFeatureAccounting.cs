/*
 * Accounting feature that exists once per process and is reached through Instance; its lifecycle
 * hooks do nothing and it declares no dependencies.
 */
namespace Ozeki
{
  [OzA_NiceTypeName("Accounting")]
  public class OzFeatureAccounting : OzFeature
  {
    private static readonly object _sync = new object();

    private static OzFeatureAccounting _instance = null;
    protected override void DoInitialize()
    {
    }

    protected override void DoAddSitemapNodes()
    {
    }

    protected override void DoRegisterTypes()
    {
    }
    public static OzFeatureAccounting Instance
    {
      get
      {
        // The unlocked check returns quickly once the instance exists; the second check inside the
        // lock stops two threads that both passed the first check from each building an instance.
        if (_instance != null)
        {
          return _instance;
        }

        lock (_sync)
        {
          if (_instance != null)
          {
            return _instance;
          }

          _instance = new OzFeatureAccounting();
          return _instance;
        }
      }
    }
    protected OzFeatureAccounting() { }

    protected override OzFeature[] DoGetDependencies()
    {
      return new OzFeature[]
      {
      };
    }

    protected override void DoStart()
    {
    }

    protected override void DoStop()
    {
    }
  }
}
