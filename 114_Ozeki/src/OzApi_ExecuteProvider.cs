/*
 * Runs a command through the base executor, and for HTTP request contexts then sets the request's
 * response format parameter to JSON. One shared instance is created lazily through Instance, and
 * the private constructor keeps it the only one.
 */
namespace Ozeki
{
	/// <summary>
	/// Executes a command with a known context and adds descendant-specific technical and JSON-specific stuffs to the request
	/// </summary>
	public class OzApi_ExecuteProvider : OzApi_Execute
	{
		private static readonly object _sync = new object();

		private static OzApi_ExecuteProvider _instance;
		
		public override OzApi_CommandResult Execute(OzApi_Command command, OzApi_Context r)
		{
			var result = base.Execute(command, r);

			var context = r as OzApi_Context_HttpRequest;
			if (context != null) { AddResponseFormat(context, "application/json"); }
			
			return result;
		}

		private static void AddResponseFormat(OzApi_Context_HttpRequest httpRequestContext,
			string responseFormat)
		{
			// Removing before adding replaces any format value the client supplied with the JSON
			// one.
			httpRequestContext.Request.RequestParamList.Remove("responseformat");
			httpRequestContext.Request.RequestParamList.Add("responseformat", responseFormat);
		}
		
		public static OzApi_ExecuteProvider Instance
		{
			get
			{
				if (_instance != null) { return _instance; }
				
				// Checked again under the lock so that two threads that both passed the first
				// check create only one instance.
				lock (_sync)
				{
					if (_instance != null) { return _instance; }
					
					_instance = new OzApi_ExecuteProvider();

					return _instance;
				}
			}
		}
		
		private OzApi_ExecuteProvider() {}
	}
}
