/*
 * Base resolver for desktop platforms that registers shared services in a dependency container and
 * returns instances by type through Resolve.
 */
using Ozeki.Media;

namespace Ozeki.Common
{
    internal abstract class CommonDependencyResolverDesktop : IOsDependentDependencyResolver
    {
        /// <summary>
        /// Protected so derived resolvers can register further dependencies in the same container.
        /// </summary>
        protected DependencyContainer container;

        public CommonDependencyResolverDesktop()
        {
            container = new DependencyContainer();
            // Registered as a singleton, so every resolve returns the same 20-minute trial-time
            // object.
            container.AddDependency<ITrialTime>(() => new TrialTime(trialDurationInMinutes: 20, description: "VoIP_SDK"), singleton: true);
            container.AddDependency<INativeAPI>(() => NativeAPIFactory.Create(), singleton: true);
            // Not a singleton, so each resolve builds a new codec manager.
            container.AddDependency<ICodecFactoryManager>(() => new SelectableCodecManager(), singleton: false);
        }

        public T Resolve<T>() where T : class
        {
            return container.Resolve<T>();
        }
    }
}
