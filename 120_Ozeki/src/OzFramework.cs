/*
 * Exposes one shared log source, created under the name "Base".
 */
using Ozeki;

namespace Ozeki {
    public static class OzFramework {
        public static OzLogSource LogSource = OzLogSource.Create ("Base"); 
    }
}
