/*
 * Of the three loader hooks only the feature step acts, adding the accounting feature's singleton
 * to the feature manager.
 */
namespace Ozeki
{
  public class Loader_BusinessAccounting : OzLoader
  {
    public override void CreateTypes(object context)
    {
    }

    public override void CreateFeatures(object context)
    {
      OzFeatureManager.Instance.Add(OzFeatureAccounting.Instance);
    }

    public override void CreateApps(object context)
    {
    }
  }
}
