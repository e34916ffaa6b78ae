/*
 * Extends the desktop resolver by registering the Linux wave-in and wave-out factory selectors in
 * the inherited container when it is constructed.
 */
using Ozeki.Media;

namespace Ozeki.Common
{
    class CommonDependencyResolverLinux : CommonDependencyResolverDesktop
    {
        public CommonDependencyResolverLinux()
        {
            container.AddDependency<IWaveInFactorySelector>(() => new WaveInFactorySelector(), true);
            container.AddDependency<IWaveOutFactorySelector>(() => new WaveOutFactorySelector(), true);
        }
    }
}
