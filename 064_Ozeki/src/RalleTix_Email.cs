/*
 * Registers the e-mail server feature with the feature manager during creation.
 */
using Ozeki.Ext.Email;
namespace Ozeki
{
    public class RalleTix_Email : OzLoaderSystem
    {
        public override void Create(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureEmailServer.Instance);
        }
    }
}
