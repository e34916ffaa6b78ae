using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyneTra;
using System.IO;

namespace ozAddressbookAPI
{
    /// <summary>
    /// Connection to Ozeki Phone System.
    /// </summary>
    public enum ConnState
    {
        /// <summary>
        /// Not connected to Ozeki Phone System. Something is wrong or asymmetric.
        /// </summary>
        NotConnected = 0,

        /// <summary>
        /// Connected to Ozeki Phone System.
        /// </summary>
        Connected = 1,

        // the name address books of the older API use
        csConnected = Connected
    }

    /// <summary>
    /// Modifying contact result
    /// </summary>
    public enum ContactResult
    {
        /// <summary>
        /// All successfull, no error detected
        /// </summary>
        Successful = 0,

        /// <summary>
        /// Something went wrong
        /// </summary>
        Failed = 1,

        /// <summary>
        /// The operation is not supported with the specified parameter
        /// </summary>
        NotSupported = 2,

        // the names address books of the older API use
        cr_SUCCESS = Successful,
        cr_GENERAL_ERROR = Failed
    }

    /// <summary>
    /// Property types for custom searching
    /// </summary>
    public enum PropertyType
    {
        /// <summary>
        /// Default - no concrete search
        /// </summary>
        Any = 0,

        /// <summary>
        /// id std search property
        /// </summary>
        Id = 1,

        /// <summary>
        /// Name std search property
        /// </summary>
        Name = 2,

        /// <summary>
        /// Mobile std search property
        /// </summary>
        Mobile = 3,

        /// <summary>
        /// Telephone std search property
        /// </summary>
        Telephone = 4,

        /// <summary>
        /// Fax std search property
        /// </summary>
        Fax = 5,

        /// <summary>
        /// Email std search property
        /// </summary>
        Email = 6,

        /// <summary>
        /// Im std search property
        /// </summary>
        Im = 7,

        /// <summary>
        /// Other std search property
        /// </summary>
        Other = 8,

        /// <summary>
        /// Comment std search property
        /// </summary>
        Comment = 9,

        /// <summary>
        /// CreateTime std search property
        /// </summary>
        CreateTime = 10,
    }

    /// <summary>
    /// Selects the file format for Import and Export on the address book interface.
    /// </summary>
    public enum FormatType
    {
        Excel = 0,
        Csv = 1,
        Xml = 2
    }

    /// <summary>
    /// Contract an address-book plug-in implements. The host initializes and configures it,
    /// connects, then calls the lookup, edit and resolve members.
    /// </summary>
    public interface IAddressbookEvents
    {
        #region Properties
        /// <summary>
        /// Gets the contactlist
        /// </summary>
        List<ozContact> Contacts { get; }

        /// <summary>
        /// Gets the grouplist
        /// </summary>
        List<ozContactGroup> Groups { get; }

        /// <summary>
        /// Gets the api name
        /// </summary>
        string AddressbookName { get; }
        #endregion

        #region Control

        /// <summary>
        /// Called first, with the logger and the instance directory the plug-in may use for its own
        /// files.
        /// </summary>
        void DoInit(OzLogger logWriter, String instanceDir);

        /// <summary>
        /// Shut down the api
        /// </summary>
        void OnShutdown();

        /// <summary>
        /// Get the form with is implemented from the 'UserControl' class
        /// </summary>
        /// <returns>config window</returns>
        Form OnGetConfigformControl();

        /// <summary>
        /// Get implemented configuration form's name
        /// </summary>
        /// <returns>implemented configuration form's name</returns>
        string OnGetConfigFormControlName();//The name of the custom configurable control which configures the api. The name of the control's form.

        /// <summary>
        /// Gets the running settings for configuration control
        /// </summary>
        /// <param name="settings">API setting in key-value array</param>
        void OnConfigure(ozHashtable settings);

        /// <summary>
        /// Event to connect to the addressbook
        /// </summary>
        /// <returns>success or fail</returns>
        ConnState OnConnect();

        /// <summary>
        /// Event for disconnect from addressbook
        /// </summary>
        void OnDisconnect();
        #endregion

        #region Host callbacks

        #region Find Contact
        /// <summary>
        /// Finds a contact based on its properties
        /// </summary>
        /// <param name="contact">contact to compare with</param>
        /// <returns>hit with all properties (to modify contact) if found</returns>
        ozContact Find(ozContact contact);

        /// <summary>
        /// Finds a contact based on its Id
        /// </summary>
        /// <param name="id">id of the searching item</param>
        /// <returns>first hit with all properties (to modify contact) if found</returns>
        ozContact Find(String id);

        /// <summary>
        /// Finds a contact based it's property
        /// </summary>
        ozContact Find(String property, PropertyType type);
        #endregion

        #region Find Group
        /// <summary>
        /// Find all contacts based on their property
        /// </summary>
        /// <param name="property">property value to find</param>
        /// <param name="type">property type</param>
        /// <returns>all found items</returns>
        List<ozContact> FindAll(string property, PropertyType type);

        /// <summary>
        /// Finds a group based on its properties
        /// </summary>
        /// <param name="group">group to comapre with</param>
        /// <returns>hit with all properties (to modify group) if found</returns>
        ozContactGroup FindGroup(ozContactGroup group);

        /// <summary>
        /// Finds a group based on its Id
        /// </summary>
        /// <param name="id">id of the searching item</param>
        /// <returns>first hit with all properties (to modify group) if found</returns>
        ozContactGroup FindGroup(String id);

        /// <summary>
        /// Finds a group based it's property
        /// </summary>
        ozContactGroup FindGroup(String property, PropertyType type);

        /// <summary>
        /// Find all groups based on their property
        /// </summary>
        /// <param name="property">property value to find</param>
        /// <param name="type">property type</param>
        /// <returns>all found items</returns>
        List<ozContactGroup> FindAllGroup(String property, PropertyType type);
        #endregion

        /// <summary>
        /// Look up return a caller's id from ito the addressbook
        /// </summary>
        /// <param name="address">Id of the caller</param>
        /// <returns>caller name if found</returns>
        String LookupName(String address);
        #endregion

        #region Modify Contact
        /// <summary>
        /// Adds a new item to the addressbook
        /// </summary>
        /// <param name="contact">contact to add</param>
        /// <returns>success if successeful, nonsuccess if something went wrong</returns>
        ContactResult CreateContact(ozContact contact);

        /// <summary>
        /// Delete item from the addressbook
        /// </summary>
        /// <param name="contact">contact to delete</param>
        /// <returns>success if successeful, nonsuccess if something went wrong</returns>
        ContactResult DeleteContact(ozContact contact);

        /// <summary>
        /// Delete item from the addressbook based on item id
        /// </summary>
        /// <param name="pId">Id to delete</param>
        /// <returns>success if successeful, nonsuccess if something went wrong</returns>
        ContactResult DeleteContact(String pId);

        /// <summary>
        /// Updates an item in the addressbook
        /// </summary>
        /// <param name="oldContact">old contact</param>
        /// <param name="newContact">new contact</param>
        /// <returns>success if successeful, nonsuccess if something went wrong</returns>
        ContactResult UpdateContact(ozContact oldContact, ozContact newContact);
        #endregion

        #region Modify Group
        /// <summary>
        /// Adds a new group to the addressbook
        /// </summary>
        /// <param name="group">group to add</param>
        /// <returns>success if successeful, nonsuccess if something went wrong</returns>
        ContactResult CreateGroup(ozContactGroup group);

        /// <summary>
        /// Delete group from the addressbook
        /// </summary>
        /// <param name="group">group to delete</param>
        /// <returns>success if successeful, nonsuccess if something went wrong</returns>
        ContactResult DeleteGroup(ozContactGroup group);

        /// <summary>
        /// Updates a group in the addressbook
        /// </summary>
        /// <param name="oldGroup">old group</param>
        /// <param name="newGroup">new group</param>
        /// <returns>success if successeful, nonsuccess if something went wrong</returns>
        ContactResult UpdateGroup(ozContactGroup oldGroup, ozContactGroup newGroup);

        /// <summary>
        /// Adds a member to a contactgroup
        /// </summary>
        /// <param name="group">group to be added</param>
        /// <param name="contact">member to be added</param>
        /// <returns>success if successeful, nonsuccess if something went wrong</returns>
        ContactResult AddToGroup(ozContactGroup group, ozContact contact);

        /// <summary>
        /// Removes a member from a contactgroup
        /// </summary>
        /// <param name="group">group to remove from</param>
        /// <param name="contact">member to be removed</param>
        /// <returns>success if successeful, nonsuccess if something went wrong</returns>
        ContactResult RemoveFromGroup(ozContactGroup group, ozContact contact);
        #endregion

        #region Other

        /// <summary>
        /// Event is generated when Ozeki needs to resolve an address from a group name
        /// </summary>
        /// <param name="name">Name of the group</param>
        /// <param name="msgType">type of the message for check</param>
        /// <param name="addressbookError">Error message where error happened. Null/Empty if no error</param>
        /// <returns>addresses belonging to group</returns>
        string ResolveAddr(string name, string msgType, out string addressbookError);

        /// <summary>
        /// Handles a message received from the originator and returns a reply text for the given
        /// message type.
        /// </summary>
        string ProcessIncoming(string originator, string messageData, string messageType);
        #endregion

        /// <summary>
        /// Imports the file in the given format into this address book; formats without an importer
        /// report NotSupported.
        /// </summary>
        ContactResult Import(string fileName, FormatType type);

        /// <summary>
        /// ms is created by the implementation and holds a complete file. The group selects which
        /// contacts to export.
        /// </summary>
        ContactResult Export(out MemoryStream ms, FormatType type, ozContactGroup group);

    }
}
