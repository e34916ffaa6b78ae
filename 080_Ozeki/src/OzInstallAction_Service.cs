/*
 * Base class for install actions on an operating-system service described by name, display name
 * and executable file. GetService turns these fields into the service description that subclasses
 * hand to OzServiceProvider. That description always uses automatic start and a binary path built
 * from the prefix and the file name. All fields are serialized, and GetMD5 hashes them together.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
	[KnownType(typeof(OzInstallAction_ServiceStop))]
	[KnownType(typeof(OzInstallAction_ServiceStart))]
	[KnownType(typeof(OzInstallAction_ServiceRegister))]
	[KnownType(typeof(OzInstallAction_ServiceUnregister))]
	[DataContract(Name = "OzInstallAction_Service", Namespace = "Ozeki")]
	public abstract class OzInstallAction_Service : OzInstallAction
	{
		#region public fields + public properties
		[DataMember]
		public string ServiceName;

		[DataMember]
		public string DisplayName;

		[DataMember]
		public string FileName;

		/// <summary>
		/// The constructor defaults this to %OZEKI%, and it is joined in front of FileName.
		/// </summary>
		[DataMember]
		public string ServicePathPrefix;
		#endregion public fields + public properties

		#region constructors
		public OzInstallAction_Service()
		{
			ServicePathPrefix = "%OZEKI%";
		}
		#endregion constructors

		/// <summary>
		/// The binary path is null when FileName or ServicePathPrefix is null.
		/// </summary>
		protected DormeTor GetService()
		{
			var service = new DormeTor()
			{
				ServiceName = ServiceName,
				DisplayName = DisplayName,
				StartMode = OzServiceStartMode.Automatic,
				BinaryPath = GetFullServicePath(PathEvaluator)
			};

			return service;
		}

		/// <summary>
		/// With the default prefix and FileName svc.exe, Path.Combine gives %OZEKI%\svc.exe on
		/// Windows, which is then passed through pathEvaluator. A null prefix or file name returns
		/// null without calling the evaluator.
		/// </summary>
		public string GetFullServicePath(Func<string, string> pathEvaluator)
		{
			if (ServicePathPrefix == null || FileName == null)
				return null;

			var path = Path.Combine(ServicePathPrefix, FileName);
			path = pathEvaluator(path);
			return path;
		}

		/// <summary>
		/// The four strings are joined in this order with no separator before hashing, and a null
		/// field contributes nothing.
		/// </summary>
		public override string GetMD5()
		{
			return OzMD5.CalculateMD5(ServiceName + DisplayName + FileName + ServicePathPrefix);
		}
	}
}
