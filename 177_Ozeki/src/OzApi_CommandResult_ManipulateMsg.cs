using System;
using System.IO;
using System.Text;

namespace Ozeki
{
	/// <summary>
	/// Represents the provider's response in an API command to a request whose handling requires
	/// manipulating the state of one or more messages.
	/// </summary>
	internal class OzApi_CommandResult_ManipulateMsg : OzApi_CommandResult_Ozeki
	{
		#region Data

		readonly OzHttpManipulateMessageResult Result;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor for non error result.
		/// </summary>
		/// <param name="result"></param>
		public OzApi_CommandResult_ManipulateMsg(OzHttpManipulateMessageResult result)
			: base()
		{
			// Result stays null when the error constructor is used.
			Result = result;
		}

		/// <summary>
		/// Constructor for error result.
		/// </summary>
		/// <param name="errorCode"></param>
		/// <param name="errorDetail"></param>
		public OzApi_CommandResult_ManipulateMsg(int errorCode, string errorDetail)
			: base(errorCode, errorDetail)
		{
		}

		#endregion

		#region Utilities

		/// <summary>
		/// Creates a response for successful processing.
		/// </summary>
		/// <returns></returns>
		protected override string CreateResponse_Success()
		{
			return CreateResponse_Success(Result);
		}

		/// <summary>
		/// Creates a response for successful processing.
		/// </summary>
		/// <param name="result"></param>
		/// <returns></returns>
		static string CreateResponse_Success(OzHttpManipulateMessageResult result)
		{
			StringBuilder sb = new StringBuilder();
			using (StringWriter sw = new StringWriter(sb))
			{
				sw.NewLine = "\n";
				sw.WriteLine("{");
				sw.WriteLine("\t\"http_code\": 200,");
				sw.WriteLine("\t\"response_code\": \"SUCCESS\",");
				sw.WriteLine("\t\"response_msg\": \"\",");
				sw.Write("\t\"data\": ");
				// From here every line break adds a tab, which nests the data object one level
				// under the outer keys.
				sw.NewLine = "\n\t";
				AppendData(sw, result);
				sw.Write("\n}");
				sw.Flush();
			} // using

			return sb.ToString().Replace("\t", "  ");
		}

		/// <summary>
		/// Appends data to the specified text writer.
		/// </summary>
		/// <param name="sw"></param>
		/// <param name="result"></param>
		static void AppendData(StringWriter sw, OzHttpManipulateMessageResult result)
		{
			string[] messageIDs = result.MessageIds;
			// Saved so the deeper indent used for the ID list can be undone before the closing
			// bracket.
			string save = sw.NewLine;

			sw.WriteLine("{");
			sw.WriteLine("\t\"folder\": " + JsonEncode(result.Folder) + ",");
			sw.Write("\t\"message_ids\": [");
			// IDs sit two tabs deeper than the data lines, which puts them at 6 spaces after the
			// final Replace.
			sw.NewLine += "\t\t";
			sw.WriteLine();
			// An empty array leaves a whitespace-only line between the brackets, which is still
			// valid JSON. A null array throws NullReferenceException.
			for (int i = 0; i < messageIDs.Length; ++i)
			{
				sw.Write(JsonEncode(messageIDs[i]));
				// The last ID gets no comma, because JSON forbids a trailing one.
				if (i == messageIDs.Length - 1)
					break;
				// else
				sw.WriteLine(",");
			}

			sw.NewLine = save;
			sw.WriteLine();
			sw.WriteLine("\t]");
			sw.Write("}");
		}

		#endregion
	}
}
