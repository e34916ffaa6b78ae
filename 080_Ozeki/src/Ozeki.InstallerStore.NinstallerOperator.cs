/*
 * Serializable install actions. The base OzInstallAction wraps Build, Install and Uninstall around
 * virtual Do hooks and logs any exception instead of rethrowing it. Its identity is an MD5 over
 * the type name and the subclass's GetMD5. That value is cached in the serialized _md5 field and
 * used as the item ID. Subtypes are found by reflection across all loaded assemblies. Execute runs
 * a program at a path resolved through PathEvaluator; TerminateProcess kills every process with a
 * given name.
 */
using Ozeki;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract(Name = "OzInstallAction_Execute", Namespace = "Ozeki")]
	public class OzInstallAction_Execute : OzInstallAction
	{
		[DataMember]
		public string PathPrefix;

		[DataMember]
		public string FilePath;

		[DataMember]
		public string Arguments;

		[DataMember]
		public bool ShowWindow;

		[DataMember]
		public bool WaitForExit;

		public OzInstallAction_Execute()
		{
			// The placeholder prefix is resolved by PathEvaluator at install time, not when the
			// action is created.
			this.PathPrefix = "%OZEKI_PROGRAMFILES%";
		}

		protected override void DoInstall()
		{
			OzLogger.Log(base.M.LogSource, LogLevel.Debug, "Executing file: " + this.FilePath);
			ProcessStartInfo startInfo = new ProcessStartInfo
			{
				FileName = this.getFullFilePath(),
				Arguments = this.Arguments,
				UseShellExecute = false,
				CreateNoWindow = false,
				WindowStyle = (this.ShowWindow ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden)
			};
			Process process = Process.Start(startInfo);
			// Without WaitForExit the action returns as soon as the process starts; with it, the
			// installing thread blocks until the process ends.
			bool flag = !this.WaitForExit;
			if (!flag)
			{
				process.WaitForExit();
			}
		}

		private string getFullFilePath()
		{
			// For example "%OZEKI_PROGRAMFILES%" and "app\setup.exe" give
			// "%OZEKI_PROGRAMFILES%\app\setup.exe", which the evaluator then expands. A rooted
			// FilePath makes Path.Combine drop the prefix.
			string fullPath = Path.Combine(this.PathPrefix, this.FilePath);
			fullPath = PathEvaluator(fullPath);
			return fullPath;
		}

		/// <summary>
		/// Every serialized setting goes into the hash, so changing any of them gives the action a
		/// different ID.
		/// </summary>
		public override string GetMD5()
		{
			return OzMD5.CalculateMD5(string.Concat(new string[]
			{
				this.PathPrefix,
				this.FilePath,
				this.Arguments,
				this.ShowWindow.ToString(),
				this.WaitForExit.ToString()
			}));
		}

		public override string ToString()
		{
			return "Execute file: " + this.FilePath;
		}
	}
	[OzA_NiceTypeName("Install action")]
	[KnownType("GetKnownTypes")]
	[OzA_ListHeader(AddButtonVisible = OzVisibility.Hidden, DeleteButtonVisible = OzVisibility.Hidden, CheckBoxVisible = OzVisibility.Hidden, RowClickBehaviour = OzEnum_RowClickBehaviour.None)]
	[DataContract(Name = "OzInstallAction", Namespace = "Ozeki")]
	public class OzInstallAction : OzManagedItem
	{
		/// <summary>
		/// The data contract serializer finds this method by name through
		/// KnownType("GetKnownTypes"), so it must stay static and keep this name.
		/// </summary>
		[OzA_DoNotObfuscate]
		private static Type[] GetKnownTypes()
		{
			return OzInstallAction._knownTypes;
		}
		public string MD5
		{
			get
			{
				// Computed on first use and cached; a deserialized action keeps the stored value
				// rather than recomputing it.
				return this._md5 ?? this.UpdateMD5();
			}
		}
		/// <summary>
		/// Prefixing the type name gives two action types with identical data different IDs. If
		/// GetMD5 throws, the hash of ToString is used instead.
		/// </summary>
		public string UpdateMD5()
		{
			string md5Original;
			try
			{
				md5Original = GetMD5();
			}
			catch
			{
				OzLogger.Log(base.M.LogSource,LogLevel.Error, "The MD5 of the install action was null: " + ToString());
				md5Original = OzMD5.CalculateMD5(ToString());
			}
			this._md5 = OzMD5.CalculateMD5(base.GetType().ToString() + md5Original);
			return this._md5;
		}
		public virtual string GetMD5()
		{
			return OzMD5.CalculateMD5(ToString());
		}
		/// <summary>
		/// Runs at most once per instance. _built is set before DoBuild, so a failed build is not
		/// retried. The MD5 is refreshed after DoBuild because building may change the hashed
		/// fields.
		/// </summary>
		public void Build()
		{
			bool flag = this._built;
			if (flag)
			{
				OzLogger.Log(base.M.LogSource,LogLevel.Info, "Install action was already built. " + ToString());
			}
			else
			{
				this._built = true;
				try
				{
					DoBuild();
					UpdateMD5();
				}
				catch (Exception ex)
				{
					OzLogger.Log(base.M.LogSource,LogLevel.Error, "Packaging failed for install action " + ToString() + ". " + ex.Message);
				}
			}
		}

		protected virtual void DoBuild()
		{
		}

		public virtual void PrepareForUpload()
		{
		}
		public virtual void CleanAfterUpload()
		{
		}
		public virtual void Downloaded()
		{
		}

		/// <summary>
		/// Failures are logged to both the action's source and the installer feature's source, then
		/// swallowed, so later actions in a sequence still run.
		/// </summary>
		public void Install()
		{
			try
			{
				DoInstall();
			}
			catch (Exception ex)
			{
				OzLogger.Log(new OzLogSource[] { base.M.LogSource, OzFeatureInstaller.Instance.LogSource }, LogLevel.Error, "Cannot perform installation of " + ToString() + ". " + ex.Message);
			}
		}

		protected virtual void DoInstall()
		{
		}
		[DataMember]
		public virtual bool UninstallDisabled
		{
			get; set;
		}

		/// <summary>
		/// When UninstallDisabled is set nothing happens; otherwise errors are logged like
		/// Install's.
		/// </summary>
		public void Uninstall()
		{
			try
			{
				bool flag = UninstallDisabled;
				if (!flag)
				{
					DoUninstall();
				}
			}
			catch (Exception ex)
			{
				OzLogger.Log(OzFeatureInstaller.Instance.LogSource,LogLevel.Error, "Cannot perform uninstallation of " + ToString() + ". " + ex.Message);
			}
		}

		protected virtual void DoUninstall()
		{
		}
		[OzA_List("Description")]
		public string Description
		{
			get
			{
				return ToString();
			}
		}
		public override string ToString()
		{
			return "Abstract installation action";
		}
		/// <summary>
		/// The ID is the MD5, so two actions of the same type with the same data share one ID.
		/// </summary>
		protected override string GetID()
		{
			return MD5;
		}

		/// <summary>
		/// Filled once, at type initialization, by scanning all assemblies for subclasses.
		/// </summary>
		private static readonly Type[] _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzInstallAction), false);

		/// <summary>
		/// Serialized, so the hash travels with the action and MD5 does not recompute it after
		/// loading.
		/// </summary>
		[DataMember]
		private string _md5;

		/// <summary>
		/// Not serialized, so a deserialized copy can be built again.
		/// </summary>
		private bool _built;
		/// <summary>
		/// Falls back to ZenbeNex.EvaluatePath when no evaluator was set.
		/// </summary>
		public Func<string, string> PathEvaluator
		{
			get
			{
				return this._pathEvaluator ?? new Func<string,string>(ZenbeNex.EvaluatePath);
			}
			set
			{
				this._pathEvaluator = value;
			}
		}

		private Func<string, string> _pathEvaluator;
	}
	[DataContract(Name = "OzInstallAction_TerminateProcess", Namespace = "Ozeki")]
	public class OzInstallAction_TerminateProcess : OzInstallAction
	{
		[DataMember]
		public string ProcessName;
		/// <summary>
		/// Kills every process with that name; no match does nothing. If Kill throws (for example
		/// because the process has already exited), the remaining processes are skipped and Install
		/// logs the error.
		/// </summary>
		protected override void DoInstall()
		{
			OzLogger.Log(base.M.LogSource,LogLevel.Debug, "Terminating process: " + ProcessName);
			foreach (Process process in Process.GetProcessesByName(ProcessName))
			{
				process.Kill();
			}
		}
		/// <summary>
		/// Only the process name is hashed; the base class adds the type name.
		/// </summary>
		public override string GetMD5()
		{
			return OzMD5.CalculateMD5(ProcessName);
		}
		public override string ToString()
		{
			return "Terminate process: " + ProcessName;
		}
	}
}
