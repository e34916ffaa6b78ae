/*
 * A lazily created singleton, built under a lock, that manages repeated tasks. Its constructor
 * registers it as the default manager for OzRepeatedTask, requires task names to be unique, and
 * makes the items persistent under the scheduler app.
 */
using Ozeki;

public class OzRepeatedTaskManager : OzItemManager<OzRepeatedTask>
{
	private static readonly object _sync = new object();

	private static OzRepeatedTaskManager _instance;

	public static OzRepeatedTaskManager Instance
	{
		get
		{
			if (_instance == null)
			{
				lock (_sync)
				{
					if (_instance == null)
					{
						_instance = new OzRepeatedTaskManager();
					}
				}
			}
			return _instance;
		}
	}

	private OzRepeatedTaskManager()
	{
		OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzRepeatedTask), this);
		AddConstraint_UniqueName();
		MakePersistent(OzAppScheduler.Instance);
	}
}
