using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// This is the start point of the modem GPS extension.
    /// It will be called when the dll is loaded from this extension.
    /// </summary>
    public class Loader_ModemGPS : OzLoader
    {
        #region Public methods

        /// <summary>
        /// Registers the feature of this extension.
        /// This function will be called when the extension is loaded to the system.
        /// </summary>
        /// <param name="context">Context. Parameter is currently ignored.</param>
        public override void CreateFeatures(object context)
        {
            // Registers the single shared feature instance, so loading more than once adds the
            // same object.
            OzFeatureManager.Instance.Add(OzFeatureModemGPS.Instance);
        }

        #endregion
    }
}
