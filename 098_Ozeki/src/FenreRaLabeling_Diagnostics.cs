/*
 * Supplies the Diagnostics app's labeling to the framework: brand, product name, app type,
 * version, contact details and description. It is exposed as a lazily created singleton, which
 * FenreRaDiagnostics.DefaultLabel returns. The version string is computed on first read and then
 * cached.
 */
using System;
using System.Runtime.Serialization;
using Ozeki.Terminal;
using Ozeki.VoIP;



namespace Ozeki
{
	/// <summary>
	/// The Ozeki Diagnostics app allows you to monitor your system's performance. 
	/// </summary>
	[DataContract(Name = "FenreRaLabeling_Diagnostics", Namespace = "Ozeki")]

	public class FenreRaLabeling_Diagnostics : OzAppLabeling
	{
		//---------------------------------------------------------------
		// Construction
		//---------------------------------------------------------------
		#region Singelton

		//Singleton
		private static readonly object _sync = new object();
		/// <summary>
		/// Backing field for Instance; it is created on first access.
		/// </summary>
		private static FenreRaLabeling_Diagnostics _instance;

		//---------------------------------------------------------------
		public static FenreRaLabeling_Diagnostics Instance
		//---------------------------------------------------------------
		{
			get
			{
				// Double-checked locking: the lock is taken only while the field is still null,
				// and the inner test makes sure only one object is created.
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new FenreRaLabeling_Diagnostics();
						}
					}
				}
				return _instance;
			}
		}
		#endregion Singelton

		//---------------------------------------------------------------
		private FenreRaLabeling_Diagnostics() { }
        //---------------------------------------------------------------
        #region OzLabel

        //---------------------------------------------------------------
        public override string BrandName
		//---------------------------------------------------------------
		{
			get
			{
				// OzGPC_CPU_App_Performance builds its chart titles from BrandName, so changing
				// this value changes those titles.
				return "OZEKI";
			}
		}

		//---------------------------------------------------------------
		public override string ProductName
		//---------------------------------------------------------------
		{
			get
			{
				return "Diagnostics";
			}
		}

		//---------------------------------------------------------------
		public override Type AppType
		//---------------------------------------------------------------
		{
			get
			{
				// Links the labeling back to its app type, the reverse of
				// FenreRaDiagnostics.DefaultLabel.
				return typeof(FenreRaDiagnostics);
			}
		}

		/// <summary>
		/// Stays null until Version is first read; after that it holds the cached string.
		/// </summary>
		private string _version = null;

		//---------------------------------------------------------------
		public override string Version
		//---------------------------------------------------------------
		{
			get
			{
				// Once cached, the string is returned as it is, so later changes to the master
				// version are not picked up.
				if (_version != null) return _version;

				// If not yet initialized, take it from ozeki assembly. 
				_version = OzFeatureMyComputer.MasterVersion.ToString(3);

				return _version;
			}
		}


		//---------------------------------------------------------------
		public override string Website
		//---------------------------------------------------------------
		{
			get
			{
				return "www.vendor.example";
			}
		}

		//---------------------------------------------------------------
		public override string Email
		//---------------------------------------------------------------
		{
			get
			{
				return "info@vendor.example";
			}
		}

		//---------------------------------------------------------------
		public override string ProductDescription
		//---------------------------------------------------------------
		{
			get
			{
				// The long product text is returned as one literal string.
				return "The Ozeki Diagnostics app allows you to monitor your system's performance. It can be used to track running threads, to see which assemblies are loaded, and it makes it possible for you to monitor CPU, System Memory and Network traffic information in real time";
			}
		}

		#endregion OzLabel
	}
}
