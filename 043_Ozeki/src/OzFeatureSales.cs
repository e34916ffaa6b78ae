/*
 * Defines the business-sales feature as a process-wide singleton, plus a loader whose
 * CreateFeatures adds that singleton to the feature manager. Of the lifecycle hooks, only type
 * registration and the dependency list do work here; the rest are empty. ChargingService holds the
 * payment charger and creates a default one lazily unless one was assigned.
 */
using Ozeki;


namespace Ozeki
{
	#region OzFeature

	[OzA_NiceTypeName("Business sales")]
	public class OzFeatureBusinessSales : OzFeature
	{
		IOzPaymentCharginService _chargingService;

		protected override void DoInitialize()
		{
			
		}

		protected override void DoAddSitemapNodes()
		{
			SetupRedirections();
		}

		void SetupRedirections()
		{
		}



		protected override void DoRegisterTypes()
		{
			// Selects which concrete payment-option type is used when payment options are created
			// or edited.
			OzEntityDescription<OzPaymentOption>.Get.TypeSelector = typeof(OzGPC_TypeSelector_PaymentOption);
		}


		protected override OzFeature[] DoGetDependencies()
		{
			// Declares that this feature relies on the communication feature's singleton.
			return new OzFeature[] { OzFeatureCommunication.Instance };
		}

		public IOzPaymentCharginService ChargingService
		{
			get
			{
				// A caller may swap in its own charger through the setter. Assigning null makes
				// the next read create a fresh default.
				if (_chargingService == null)
					_chargingService = new OzPaymentCharginService();
				return _chargingService;
			}
			set
			{
				_chargingService = value;
			}
		}

		protected override void DoStart()
		{
		}

		protected override void DoStop()
		{
			
		}




		#region Singleton implementation

		public static OzFeatureBusinessSales Instance
		{
			get
			{
				// The unlocked check skips the lock once the instance exists. The second check,
				// inside the lock, stops two racing threads from each constructing one.
				if (_instance != null)
					return _instance;
				lock (_sync)
				{
					if (_instance != null)
						return _instance;
					_instance = new OzFeatureBusinessSales();
					return _instance;
				}
			}
		}
		static OzFeatureBusinessSales _instance;
		static readonly object _sync = new object();
		#endregion


		public string SalesService = ("service@company.example@%");
		public string SalesServicePublicKey = ("3082010A0282010100CB993B33428E81B1239C4061F345B90B24FE25FC2389C2AEB54768169C1DE7B049D340B2E2ECECF5329F779B" +
			"5702CC948AB2BDC468E42F9C12B4F64B9EF7132A1F1B161D9F2FBDF4A52E96C38D2A21E93520BC937929FFF68A6F8F2AB12" +
			"948764C66DF23DFB55F811A9E94169ABB93BAC38B6498B7B3BBE431A6109BB25887C876A511F8D5E125E4D9ABABBD6A2DD2" +
			"C2A64CC38534AAEFD07CF4297C0BA8925C81A4637A4A81F4F91B17C3DF205C76D916BA190168B070091B59241BA1EB9B6E2E" +
			"B3D7A795E8868F06284401D8DB7FEB7EDE1A648A33444A4B11FF0A0A1BE17310195CFA4A928FE6F8F4EF84126A09C920B204" +
			"35E074174171825B5BF53F25F1A50203010001");


		#region .ctor and loggin

		/// <summary>
		/// Protected, so callers reach the feature through Instance. Constructing it creates its
		/// own log source.
		/// </summary>
		protected OzFeatureBusinessSales()
		{
			setupLogging();
		}

		void setupLogging()
		{
			M.LogSource = OzLogSource.Create("Business sales");
			// Keeps this feature's log entries out of the system log.
			OzSystemLogger.ExcludeFromSyslog(M.LogSource);
		}
		#endregion
	}

	#endregion

	#region OzLoader

	public class Loader_BusinesSales : OzLoader
	{
		public override void CreateTypes(object context)
		{
		}

		public override void CreateFeatures(object context)
		{
			// Registers the shared singleton rather than a new instance.
			OzFeatureManager.Instance.Add(OzFeatureBusinessSales.Instance);
		}

		public override void CreateApps(object context)
		{
		}
	}

	#endregion
}
