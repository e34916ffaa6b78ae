/*
 * Provides one shared audio/video feature instance, created on first access under a lock. It also
 * carries settable slots for a camera filter page type and a filter manager, which stay null until
 * assigned.
 */
using System;

namespace Ozeki
{
    [OzA_NiceTypeName("Audio/Video base")]
    public class OzFeature_All_AV : OzFeature
    {
        private static readonly object _sync = new object();
        private static OzFeature_All_AV _instance;
        public static OzFeature_All_AV Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeature_All_AV();

                    return _instance;
                }
            }
        }
        public Type CamFiltersPageType { get; set; }
        public OzItemManager CamFilterManager { get; set; }

        /// <summary>
        /// Protected so subclasses can exist, but Instance always builds this base type.
        /// </summary>
        protected OzFeature_All_AV() 
        { 
        }
    }
}
