/*
 * Extends the desktop resolver by registering Windows factory selectors for wave input and output
 * devices in the shared dependency container.
 */
using Ozeki.Media;
using System.Windows;

namespace Ozeki.Common
{
    internal class CommonDependencyResolverWindows : CommonDependencyResolverDesktop
    {
        public CommonDependencyResolverWindows() :
            base()
        {
            container.AddDependency<IWaveInFactorySelector>(() => new WaveInFactorySelector(), true);
            container.AddDependency<IWaveOutFactorySelector>(() => new WaveOutFactorySelector(), true);
        }
    }
}
