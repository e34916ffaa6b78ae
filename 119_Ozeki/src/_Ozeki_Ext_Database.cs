/*
 * Wires database support into the feature system. OzFeatureDatabase is a lazily created singleton
 * that registers the "sql" persistence type, the database entity types and their selectors.
 * OzDatabase_Provider maps each connection kind to a connection class and a command class.
 * Loader_Database adds two feature singletons to the feature manager, while the remaining classes
 * carry attributes that label the database types offered for creation.
 */
using Ozeki;
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
namespace Ozeki {
[OzA_NiceTypeName("Database")]
public class OzFeatureDatabase : OzFeature
	{
	/// <summary>
	/// Lock guarding the first creation of _instance inside Instance.
	/// </summary>
	static readonly object _sync = new object();
	static OzFeatureDatabase _instance;
	public const string PageName_Databases = "Databases";
	/// <summary>
	/// TryAdd leaves any entry already stored under "sql" in place; the communication and
	/// authentication features are then made to depend on this one.
	/// </summary>
	protected override void DoInitialize() {
		OzPersistence.PersistenceTypes.TryAdd("sql",typeof(OzPersistenceSQLConfig));
		DependingOnMe();
	}
	protected override void DoRegisterTypes() {
		// OzC_DB gets OzTypeSelector_Database and is registered under OzC_Application, while
		// OzC_Database gets the connection selector with four registered connection subclasses.
		OzEntityDescription.Create(typeof(OzC_DB)).TypeSelector = typeof(OzTypeSelector_Database);
		OzTypeSelector_Reg<OzC_Application>.RegisterType(typeof(OzC_DB));
		OzEntityDescription<OzC_Database>.Get.TypeSelector = typeof(OzTypeSelector_DatabaseConn);
		OzTypeSelector_Reg<OzC_Database>.RegisterType(typeof(OzC_Database_ODBC));
		OzTypeSelector_Reg<OzC_Database>.RegisterType(typeof(OzC_Database_MySQL));
		OzTypeSelector_Reg<OzC_Database>.RegisterType(typeof(OzC_Database_Oracle));
		OzTypeSelector_Reg<OzC_Database>.RegisterType(typeof(OzC_Database_PostgreSQL));
	}
	/// <summary>
	/// Double-checked lock: the unlocked test returns quickly once the instance is set, and the
	/// second test inside the lock stops two threads racing on the first call from each
	/// constructing an instance.
	/// </summary>
	public static OzFeatureDatabase Instance { get {
		if(_instance != null)
			return _instance;
		lock(_sync)
		 {
			if(_instance != null)
				return _instance;
			_instance = new OzFeatureDatabase();
		 }
		return _instance;
	}}
	/// <summary>
	/// Protected so outside code obtains the instance through Instance.
	/// </summary>
	protected OzFeatureDatabase() {}
	protected override OzFeature[] DoGetDependencies() {
		return new OzFeature[]{OzFeatureMyComputer.Instance};
	}
	/// <summary>
	/// Called from DoInitialize to register this feature as a dependency of the communication and
	/// authentication features.
	/// </summary>
	void DependingOnMe() {
		OzFeatureCommunication.Instance.AddDependency(Instance);
		OzFeatureAuthentication.Instance.AddDependency(Instance);
	}
  } }

namespace Ozeki {
/// <summary>
/// Static registry from OzDatabaseConnectionType to the connection class and command class of each
/// provider. Only ODBC, MySQL, Oracle and PostgreSQL are filled in at start, and other kinds give
/// null until they are registered.
/// </summary>
public class OzDatabase_Provider {
	static readonly object _sync = new object();
	static Dictionary<OzDatabaseConnectionType,Type> _connectionProviders = 
		new Dictionary<OzDatabaseConnectionType,Type>()
		{
		 {OzDatabaseConnectionType.ODBC,typeof(System.Data.Odbc.OdbcConnection)},
		 {OzDatabaseConnectionType.MYSQL,typeof(MySql.Data.MySqlClient.MySqlConnection)},
		 {OzDatabaseConnectionType.ORACLE,typeof(Oracle.ManagedDataAccess.Client.OracleConnection)},
		 {OzDatabaseConnectionType.PostgreSQL,typeof(Npgsql.NpgsqlConnection)},
		 };
	static Dictionary<OzDatabaseConnectionType,Type> _messagingProviders =
		new Dictionary<OzDatabaseConnectionType,Type>()
		{
		 {OzDatabaseConnectionType.ODBC,typeof(System.Data.Odbc.OdbcCommand)},
		 {OzDatabaseConnectionType.MYSQL, typeof(MySql.Data.MySqlClient.MySqlCommand)},
		 {OzDatabaseConnectionType.ORACLE,typeof(Oracle.ManagedDataAccess.Client.OracleCommand)},
		 {OzDatabaseConnectionType.PostgreSQL,typeof(Npgsql.NpgsqlCommand)},
		 };
	/// <summary>
	/// The first registration for a kind wins, and an existing entry is never replaced. The check
	/// is repeated under the lock so that two callers registering the same kind cannot both reach
	/// Add, which would throw on the duplicate key.
	/// </summary>
	public static void RegisterConnectionProvider(OzDatabaseConnectionType connType, Type type) {
		if(_connectionProviders.ContainsKey(connType))
			return;
		lock(_sync) {
			if(_connectionProviders.ContainsKey(connType))
				return;
			_connectionProviders.Add(connType,type);
			return;
		}
	}
	/// <summary>
	/// The same first-wins rule as RegisterConnectionProvider, applied to the command-type table.
	/// </summary>
	public static void RegisterMessagingProvider(OzDatabaseConnectionType connType, Type type) {
		if(_messagingProviders.ContainsKey(connType))
			return;
		lock(_sync) {
			if(_messagingProviders.ContainsKey(connType))
				return;
			_messagingProviders.Add(connType,type);
			return;
		}
	}
	
	/// <summary>
	/// Returns null for a kind with no entry, for example SQLite unless it was registered; the
	/// lookup is repeated under the lock that also guards registration.
	/// </summary>
	public static Type GetDatabaseConnectionType(OzDatabaseConnectionType connType) {
		if(!_connectionProviders.ContainsKey(connType))
			return null;
		lock(_sync) {
			if(!_connectionProviders.ContainsKey(connType))
				return null;
			return _connectionProviders[connType];
		}
	}
	/// <summary>
	/// Command-type counterpart of GetDatabaseConnectionType: MYSQL yields MySqlCommand, and Text
	/// yields null.
	/// </summary>
	public static Type GetDatabaseMessagingType(OzDatabaseConnectionType connType) {
		if(!_messagingProviders.ContainsKey(connType))
			return null;
		lock(_sync) {
			if(!_messagingProviders.ContainsKey(connType))
				return null;
			return _messagingProviders[connType];
		}
	}



}

/// <summary>
/// Entity for a database connection with no members of its own; the attributes supply its display
/// name, short name, icons and description.
/// </summary>
[OzA_NiceTypeName("Database connection",ShortName="Database")]
[OzA_Icon("SQL_Database_TypeIcon.svg",Mini16x16="OzDatabaseConnection_Mini.svg")]
[OzA_Description("This is a Database connection. It allows you to execute SQL queries on your database tables.")]
public class OzC_DB:OzC
	{ }

[OzA_FormHeader(DescriptionLabel="Please select the type of database you wish to create.")]
public class OzTypeSelector_Database:OzTypeSelectorWithIcon
{
/// <summary>
/// Registers the messaging and plain connection entity types as child choices, then calls the base
/// registration.
/// </summary>
protected override void RegisterChildTypes() {
	RegisterChildEntityType(typeof(OzC_DatabaseMessaging));
	RegisterChildEntityType(typeof(OzC_Database));
	base.RegisterChildTypes();
}
}

[OzA_FormHeader(DescriptionLabel="Please select the type of database you wish to create. "
 + "If your database server is not listed, use the ODBC or OLEDB connection.")]
public class OzTypeSelector_DatabaseMessaging:OzTypeSelector_Reg<OzC_DatabaseMessaging>
{public const string DescriptionTitle="SQL messaging";
 public OzTypeSelector_DatabaseMessaging() {
	// Sets OzGPC_TypeSelectorDisplay_Solo as the display used for this selection.
	TypeSelectorGPC = typeof(OzGPC_TypeSelectorDisplay_Solo);
}}

[OzA_FormHeader(DescriptionLabel="Please select the type of database you wish to create.")]
public class OzTypeSelector_DatabaseConn:OzTypeSelector_Reg<OzC_Database>
 {  }

} 
namespace Ozeki {
public class Loader_Database:OzLoader
	{
	public override void CreateTypes(object context) { }
	/// <summary>
	/// Adds the OzFeature_All_Database and OzFeatureReporting singletons to the feature manager;
	/// CreateTypes and CreateApps do nothing here.
	/// </summary>
	public override void CreateFeatures(object context) {
		OzFeatureManager.Instance.Add(OzFeature_All_Database.Instance);
		OzFeatureManager.Instance.Add(OzFeatureReporting.Instance);
	}
	public override void CreateApps(object context) { }
}
}
