namespace Ozeki
{
	/// <summary>
	/// OzTaskList saves, and manages OzTask instances. Helps to list and call the instances with a list,
	/// because of the generic part of this class.
	/// A non-generic implementation of the OzTaskList class, that uses the OzTask class.
	/// </summary>
	public class OzTaskList : OzTaskList<OzTask>
	{
	}
}
