using System.Web.Hosting;

namespace OzUtilASP
{
	/// <summary>
	/// Runs the ASP.NET page of a directory: an ASP.NET application domain is set up on dir and
	/// each ServePage call runs the page file with the given query string and returns its output.
	/// ASP.NET loads AspWorker from the bin folder of dir, so its assembly must be there.
	/// </summary>
	public class AspHost
	{
		private readonly AspWorker worker;
		private readonly string file;

		public AspHost(string dir, string file)
		{
			this.file = file;
			worker = (AspWorker)ApplicationHost.CreateApplicationHost(typeof(AspWorker), "/", dir);
		}

		public string ServePage(string query)
		{
			return worker.ProcessRequest(file, query);
		}
	}
}
