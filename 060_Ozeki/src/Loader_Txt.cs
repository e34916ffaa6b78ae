/*
 * Loader that creates no types or apps of its own; its only effect is adding the Txt feature
 * singleton to OzFeatureManager.
 */
namespace Ozeki
{
   public class Loader_Txt : OzLoader
   {
      public override void CreateTypes(object context)
      {
      }

      public override void CreateFeatures(object context)
      {
         OzFeatureManager.Instance.Add(OzFeatureTxt.Instance);
      }

      public override void CreateApps(object context)
      {
      }

   }
}
