using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;


namespace Ozeki
{
    [OzA_NiceTypeName("Modbus")]
    public class OzFeatureModbus : OzFeature
	{

		public const string ProductCode = "OZ2MOD";
		public static int ServiceCountLimit;
		public static DateTime TimeLimit;

		private static readonly object _sync = new object();
		private static OzFeatureModbus _instance;

		/// <summary>
		/// If no licence exists yet, a trial one is installed first, then the lookup is repeated.
		/// The result may still be null.
		/// </summary>
		public OzLicenseCode GetBestLicense()
		{
			if (OzLicenseCodeManager.Instance.GetBestLicenseCode(OzFeatureModbus.ProductCode) == null)
			{
				InstallTrialLicense();
			}

			OzLicenseCode code = OzLicenseCodeManager.Instance.GetBestLicenseCode(OzFeatureModbus.ProductCode);
			if (code == null)
			{
				OzLogger.Log(this.LogSource, LogLevel.Error, "Could not install trial license");
			}

			return code;
		}


		public void InstallTrialLicense()
		{
			OzLicenseCode trial = new OzLicenseCode();
			trial.SerialNumber = "OZ2MOD-MODBUS-TRIAL-LICENSE";
			// The trial ends seven days after the moment it is installed, with four lines allowed
			// (M:4).
			trial.ActivationCode = $"{OzFeatureModbus.ProductCode};M:4,C:40,P:{DateTime.Now.AddDays(7).ToString("yyyy.MM.dd.")};TPM;000000000000000000000000;0000000000000000";

			trial.Parse(trial.ActivationCode);
			OzLicenseCodeManager.Instance.Add(trial);
		}

		/// <summary>
		/// Registers the license messages and the relevance check of this feature
		/// </summary>
		private void setLicenseMessages()
		{
			{
				string message = $"Modbus will not function in ";
				// Each entry is keyed by product code plus suffix; AddOrUpdate overwrites, so
				// repeated starts are harmless.
				OzFeatureLicensing.Instance.LicenseMessages.AddOrUpdate(OzFeatureModbus.ProductCode + ".WillExpire", message, (ProductCode, oldValue) =>
				{
					return message;
				});
			}
			{
				string message = "To use modbus you need a license.";
				OzFeatureLicensing.Instance.LicenseMessages.AddOrUpdate(OzFeatureModbus.ProductCode + ".Expired", message, (ProductCode, oldValue) =>
				{
					return message;
				});
			}
			{
				string message = $"The modbus link operates in trial mode.";
				OzFeatureLicensing.Instance.LicenseMessages.AddOrUpdate(OzFeatureModbus.ProductCode + ".Trial", message, (ProductCode, oldValue) =>
				{
					return message;
				});
			}
			{
				string message = "https://gateway-licensing.example/index.php?owpn=1097&purchase_product_id=27";
				OzFeatureLicensing.Instance.LicenseMessages.AddOrUpdate(OzFeatureModbus.ProductCode + ".PurchaseURL", message, (ProductCode, oldValue) =>
				{
					return message;
				});
			}
			{
				OzFeatureLicensing.Instance.LicenseMessageRelevant.AddOrUpdate(OzFeatureModbus.ProductCode, relevanceCheck, (ProductCode, oldValue) =>
				{
					return relevanceCheck;
				});
			}
		}

		/// <summary>
		/// Installs a restriction which disable adding Connections if maximum connection count has been reached 
		/// </summary>
		private void installConnectionCountConstraint()
		{
			// The limit is read before the constraint is attached, so the first Add check already
			// sees the licence value.
			OzConstraint_ModbusConnectionCount.Instance.UpdateLimitations();
			OzConnectionManager.Instance.AddConstraint(OzConstraint_ModbusConnectionCount.Instance);
			// Licence changes and additions re-read the limit, so an upgrade takes effect without
			// restarting.
			OzLicenseCodeManager.Instance.OnItemUpdated += Instance_OnItemUpdated;

			OzLicenseCodeManager.Instance.OnItemCountChanged += Instance_OnItemCountChanged;
		}

		/// <summary>
		/// Event handlers are detached before the constraint is removed, in reverse order of
		/// installation.
		/// </summary>
		private void unInstallConnectionCountConstraint()
		{
			OzLicenseCodeManager.Instance.OnItemUpdated -= Instance_OnItemUpdated;
			OzLicenseCodeManager.Instance.OnItemCountChanged -= Instance_OnItemCountChanged;

			OzConnectionManager.Instance.RemoveConstraint(OzConstraint_ModbusConnectionCount.Instance);
		}

		private void Instance_OnItemCountChanged(object sender, EventArgs e)
		{
			//Handle change of license count
			//for example trial and 1 gateway purchase license
			OzConstraint_ModbusConnectionCount.Instance.UpdateLimitations();
		}

		private void Instance_OnItemUpdated(object sender, OzEventArgs<OzLicenseCode> e)
		{
			OzConstraint_ModbusConnectionCount.Instance.UpdateLimitations();
		}

		private bool relevanceCheck()
		{
			IEnumerable<OzC> Ins = OzConnectionManager.Instance.Select().Where(x => (x is OzC_ModbusConn)).Query();
			return Ins.Count() > 0;
		}

		protected override void DoStart()
		{
			setLicenseMessages();
			installConnectionCountConstraint();

			OzModbusLimitInspector.Instance.Install();

			OzModbusPeriodInspector.Instance.Install();
		}

		protected override void DoStop()
		{
			unInstallConnectionCountConstraint();
		}

		public static void LogLicenseLimitations(OzLogSource logSource)
		{
			string limit = "Unlimited";
			// Zero or a negative value is logged as unlimited.
			if (OzFeatureModbus.ServiceCountLimit > 0)
			{
				limit = OzFeatureModbus.ServiceCountLimit.ToString();
			}

			OzLogger.Log(logSource, LogLevel.DEBUG, "Modbus limit: " + limit);

			string timeLimit = "Not limited";
			if (OzFeatureModbus.TimeLimit > DateTime.MinValue)
			{
				timeLimit = OzFeatureModbus.TimeLimit.ToString("yyyy-MM-dd HH:mm:ss");
			}

			OzLogger.Log(logSource, LogLevel.DEBUG, "Modbus time limit: " + timeLimit);
		}

		protected override void DoInitialize()
		{ }

		protected override void DoRegisterTypes()
		{
			OzTypeSelector_Reg<OzC_Sensor>.RegisterType(typeof(OzC_ModbusConn));
			OzEntityDescription<OzC_ModbusConn>.Get.TypeSelector = typeof(OzGPC_TypeSelector_ModbusConnections);

			OzTypeSelector_Reg<OzC_ModbusConn>.RegisterType(typeof(OzC_ModbusConn_Serial));
			OzTypeSelector_Reg<OzC_ModbusConn>.RegisterType(typeof(OzC_ModbusConn_TCP));

			OzTypeSelector_Reg<OzC_Sensor>.RegisterType(typeof(OzC_ModbusDev));
			OzEntityDescription<OzC_ModbusDev>.Get.TypeSelector = typeof(OzGPC_TypeSelector_ModbusDevices);

			OzTypeSelector_Reg<OzC_ModbusDev>.RegisterType(typeof(OzDeviceModbus_Relay));
			OzTypeSelector_Reg<OzC_ModbusDev>.RegisterType(typeof(OzDeviceModbus_ElectricityMeter));
			OzTypeSelector_Reg<OzC_ModbusDev>.RegisterType(typeof(OzDeviceModbus_TempAndHumidySensor));
			OzTypeSelector_Reg<OzC_ModbusDev>.RegisterType(typeof(OzDeviceModbus_TempSensorWithOffset));
			OzTypeSelector_Reg<OzC_ModbusDev>.RegisterType(typeof(OzDeviceModbus_IOModule));
#if DIGITAL_COUNTER
			OzTypeSelector_Reg<OzC_ModbusDev>.RegisterType(typeof(OzDeviceModbus_DigitalCounter));
#endif

			setDefaultItemManager();
		}

		private void setDefaultItemManager()
		{
			IEnumerable<Type> connTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzC_ModbusDev), false);
			foreach (Type connType in connTypes)
			{
				OzDefaultItemManagerList.SetDefaultItemManager(connType, OzConnectionManager.Instance, true);
			}
		}

		/// <summary>
		/// Left-pads bytes with zeros to four, then reads a big-endian float. A length other than
		/// lenght gives false and zero; more than four bytes leads to a float built from the first
		/// four only.
		/// </summary>
		public static bool DecodeIEEE754(byte[] bytes, out double value, int lenght)
		{
			value = 0;
			if (bytes.Length != lenght)
			{
				return false;
			}

			List<byte> fullBytes = new List<byte>();
			for (int i = 4 - bytes.Length - 1; i >= 0; i--)
			{
				fullBytes.Add((byte)0);
			}

			foreach (var b in bytes)
			{
				fullBytes.Add(b);
			}

			var tempBytes = fullBytes.ToArray();
			// Modbus sends big-endian data, so the bytes are reversed on little-endian hosts
			// before BitConverter reads them.
			if (BitConverter.IsLittleEndian)
			{
				tempBytes = tempBytes.Reverse().ToArray();
			}

			value = BitConverter.ToSingle(tempBytes, 0);

			Console.WriteLine(value);

			return true;
		}

		protected override OzFeature[] DoGetDependencies()
		{
			// Licensing, communication and serial ports are started before this feature.
			return new OzFeature[] { OzFeatureLicensing.Instance, OzFeatureCommunication.Instance, OzFeatureSerialPorts.Instance };
		}

		public static OzFeatureModbus Instance
		{
			get
			{
				if (_instance != null)
					return _instance;

				lock (_sync)
				{
					if (_instance != null)
						return _instance;

					_instance = new OzFeatureModbus();
				}

				return _instance;
			}
		}

		private OzFeatureModbus()
		{ }

	}
}
