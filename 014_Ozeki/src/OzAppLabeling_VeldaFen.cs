/*
 * Supplies the fixed branding strings, product description and app type for the update app through
 * one lazily created shared instance.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name="OzAppLabeling_VeldaFen", Namespace="Ozeki")]
    public class OzAppLabeling_VeldaFen : OzAppLabeling
    {
        public override string BrandName { get => "OZEKI"; }
        public override string ProductName { get => "Update"; }
        public override System.Type AppType { get => typeof(OzAppVeldaFen); }
        public override string Website { get => "www.vendor.example"; }
        public override string Email { get => "info@vendor.example"; }
        public override string ProductDescription => "This app allows you to manage the system update settings.";

        #region Singleton Instance
        private static readonly object _sync = new object();
        private static OzAppLabeling_VeldaFen _instance;
        public static OzAppLabeling_VeldaFen Instance
        {
            get
            {
                // Double-checked locking: the outer null test skips the lock once the instance
                // exists, and the inner test stops two threads that both passed the outer test
                // from each creating an instance.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppLabeling_VeldaFen();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Private so the Instance property is the only way to obtain one.
        /// </summary>
        private OzAppLabeling_VeldaFen()
        {
        }
    }
}
