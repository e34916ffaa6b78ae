/*
 * Registers a trial-time service in a dependency container at construction, then resolves
 * requested types through that container.
 */
namespace Ozeki.Common
{
	public abstract class OsDependentDependencyResolver : IOsDependentDependencyResolver
	{
		/// <summary>
		/// Protected, so subclasses can register more dependencies after this constructor runs.
		/// </summary>
		protected DependencyContainer container;

		public OsDependentDependencyResolver()
		{
			container = new DependencyContainer();
			container.AddDependency<ITrialTime>(() => new TrialTime(20, "VoIP_SDK"), true);
		}

		public T Resolve<T>() where T : class
		{
			return container.Resolve<T>();
		}
	}
}
