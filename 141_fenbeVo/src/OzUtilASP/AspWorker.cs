using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace OzUtilASP
{
	/// <summary>
	/// Lives in the ASP.NET application domain AspHost creates and serves its page requests.
	/// </summary>
	public class AspWorker : MarshalByRefObject
	{
		public string ProcessRequest(string page, string query)
		{
			using (StringWriter output = new StringWriter())
			{
				HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, query, output));
				output.Flush();
				return output.ToString();
			}
		}

		/// <summary>
		/// The host lives as long as the application uses it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
