/*
 * Declares the WCF service contract that clients use to manage users, drivers, routes and engine
 * settings, read logs, handle registration, send and browse messages, edit contacts and groups,
 * and run modem detection. Every operation except Logout returns OperationResult, and the generic
 * OperationResult<T> carries the returned data. Settings travel as ConfigUser, ConfigDriver and
 * ConfigEngine objects, and routes, messages and contacts as RouteEntry, OzWsEnvelope and
 * OzWsContact objects.
 */
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.ServiceModel;
using CyvaRix.Config;
using CyvaRix.Config.Driver;
using CyvaRix.Config.User;

namespace CyvaRix
{
    /// <summary>
    /// SessionMode.Required makes WCF refuse a binding that cannot keep a session, so calls from
    /// one client channel share one session.
    /// </summary>
    [ServiceContract(Namespace = "http://www.sms-gateway.example", SessionMode = SessionMode.Required)]
    public interface IWebserviceAPI
    {
        /// <summary>
        /// IsInitiating is already true by default for every operation, so this setting alone does
        /// not make Login the required first call.
        /// </summary>
        [OperationContract(IsInitiating = true)]
        OperationResult Login(string username, string password);

        /// <summary>
        /// Once Logout completes, WCF ends the session, and later calls on the same channel are not
        /// accepted.
        /// </summary>
        [OperationContract(IsTerminating = true)]
        void Logout();

        [OperationContract]
        OperationResult UserCreate(string name, UserTypes type);

        [OperationContract]
        OperationResult UserConfig(string name, ConfigUser config);

        [OperationContract]
        OperationResult<ConfigUser> UserGetConfig(string name);

        [OperationContract]
        OperationResult UserDelete(string name);

        [OperationContract]
        OperationResult UserStart(string name);

        [OperationContract]
        OperationResult UserStop(string name);

        [OperationContract]
        OperationResult<Dictionary<string, UserTypes>> UserGetInstalled();

        [OperationContract]
        OperationResult<List<string>> UserGetLog(string name);

        /// <summary>
        /// Unlike UserCreate, DriverCreate takes only a type and no name, so the name that
        /// DriverConfig, DriverStart and the others need has to be found elsewhere, for example
        /// through DriverGetInstalled.
        /// </summary>
        [OperationContract]
        OperationResult DriverCreate(DriverTypes type);

        /// <summary>
        /// The parameter is typed as the base ConfigDriver, and derived settings such as
        /// ConfigDriverVip or ConfigDriverVoip are passed through it.
        /// </summary>
        [OperationContract]
        OperationResult DriverConfig(string name, ConfigDriver config);

        [OperationContract]
        OperationResult<ConfigDriver> DriverGetConfig(string name);

        [OperationContract]
        OperationResult DriverDelete(string name);

        [OperationContract]
        OperationResult DriverStart(string name);

        [OperationContract]
        OperationResult DriverStop(string name);

        [OperationContract]
        OperationResult<Dictionary<string, DriverTypes>> DriverGetInstalled();

        [OperationContract]
        OperationResult<List<string>> DriverGetLog(string name);

        [OperationContract]
        OperationResult<List<RouteEntry>> GetRoutes();

        [OperationContract]
        OperationResult RouteCreate(RouteEntry route);

        [OperationContract]
        OperationResult RouteConfig(RouteEntry route);

        /// <summary>
        /// The direction parameter is a RoutePosition, Up, Down, First or Last, not a
        /// RouteDirection.
        /// </summary>
        [OperationContract]
        OperationResult RouteMove(RouteEntry route, RoutePosition direction);

        /// <summary>
        /// Routes are created and changed through a whole RouteEntry but deleted by name alone.
        /// </summary>
        [OperationContract]
        OperationResult RouteDelete(string name);

        [OperationContract]
        OperationResult EngineConfig(ConfigEngine config);

        [OperationContract]
        OperationResult<ConfigEngine> EngineGetConfig();

        [OperationContract]
        OperationResult<List<string>> EngineGetLog();

        [OperationContract]
        OperationResult<List<string>> EngineSqlGetLog();

        [OperationContract]
        OperationResult<List<string>> EngineDbGetLog();

        [OperationContract]
        OperationResult EngineRestart();

        [OperationContract]
        OperationResult<RegistrationInfo> RegistrationGetInfo();

        [OperationContract]
        OperationResult Register(string key);

        /// <summary>
        /// The username default, like the group default on Export, applies only to callers that
        /// compile against this interface, because a proxy generated from service metadata does not
        /// receive C# default values.
        /// </summary>
        [OperationContract]
        OperationResult SendMessage(OzWsEnvelope envelope, string username = "");

        [OperationContract]
        OperationResult<int> FolderSize(Folder folder, string username = "");

        [OperationContract]
        OperationResult<List<OzWsEnvelope>> ListFolder(Folder folder, int index, string username = "");

        /// <summary>
        /// GetMessage and DelMessage locate a message by messageId alone, with no folder or
        /// username.
        /// </summary>
        [OperationContract]
        OperationResult<OzWsEnvelope> GetMessage(string messageId);

        [OperationContract]
        OperationResult DelMessage(string messageId);

        [OperationContract]
        OperationResult EmptyFolder(Folder folder, string username = "");

        [OperationContract]
        OperationResult<List<OzWsContact>> GetContacts();

        [OperationContract]
        OperationResult<List<OzWsContactGroup>> GetContactGroups();

        [OperationContract]
        OperationResult<OzWsContact> AddContact(OzWsContact contact);

        [OperationContract]
        OperationResult RemoveContact(OzWsContact contact);

        /// <summary>
        /// Both the old and the new contact are sent, so the old value identifies the entry to
        /// replace; UpdateContactGroup follows the same pattern.
        /// </summary>
        [OperationContract]
        OperationResult UpdateContact(OzWsContact oldContact, OzWsContact newContact);

        [OperationContract]
        OperationResult<OzWsContactGroup> AddContactGroup(OzWsContactGroup group);

        [OperationContract]
        OperationResult RemoveContactGroup(OzWsContactGroup contactGroup);

        [OperationContract]
        OperationResult UpdateContactGroup(OzWsContactGroup oldContactGroup, OzWsContactGroup newContactGroup);

        [OperationContract]
        OperationResult AddToGroup(OzWsContactGroup group, OzWsContact contact);

        [OperationContract]
        OperationResult RemoveFromGroup(OzWsContactGroup group, OzWsContact contact);

        [OperationContract]
        OperationResult Export(string fileName, DataType dataType, OzWsContactGroup group = null);

        [OperationContract]
        OperationResult Import(string fileName, DataType dataType);

        [OperationContract]
        OperationResult<List<string>> GetMmsProviders();

        [OperationContract]
        OperationResult<List<string>> GetComPorts();

        /// <summary>
        /// ModemAutodetect and ModemStopDetect both take a name, so a detection started for one
        /// name is stopped with that same name.
        /// </summary>
        [OperationContract]
        OperationResult ModemAutodetect(string name);

        [OperationContract]
        OperationResult ModemStopDetect(string name);
    }
}
