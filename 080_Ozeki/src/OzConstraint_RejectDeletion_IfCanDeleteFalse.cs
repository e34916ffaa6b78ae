/*
 * Blocks removal of installed packages that are not marked deletable, and queues those packages
 * for uninstalling instead.
 */
namespace Ozeki
{
    public class OzConstraint_RejectDeletion_IfCanDeleteFalse : OzConstraint<OzProductSoftwareInstalled>
    {
        public override bool Remove(OzProductSoftwareInstalled item)
        {
            if (item.CanDelete)
            {
                return true;
            }
            else
            {
                // The uninstall request runs as a background job, so Remove returns at once.
                // Returning false keeps the item in its list until the uninstall handles it.
                OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync(
                    "OzConstraint_RejectDeletion_IfCanDeleteFalse/Remove", 
                    delegate { OzUninstallManager.Instance.AddToQueue(item); });
                return false;
            }
        }

        public override string ToString()
        {
            return "Removed items added to the uninstall queue";
        }
    }
}
