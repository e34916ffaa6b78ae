/*
 * Configures a database-messaging connection for MySQL. The constructor puts the MySQL connection
 * type and a MySQL connection-string generator on the inherited configuration. The load-or-create
 * hook records which database connection class to use. The class also supplies a sample script
 * that creates the inbound and outbound message tables. Its attributes give the serialization
 * name, the descriptive texts, the display names and the icons.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzC_DBMessaging_MySQL")]
    [OzA_Description(
        DescriptionTitle = "SQL messaging",
        Description = "Setup two database tables in your database server: ozekimessageout and ozekimessagein. " +
            "Ozekimessageout will be use for sending, the other will be used for receiving. " +
            "Outgoing messages will be automatically picked up from ozekimessageout and will be delivered. " +
            "Incoming messages will be inserted into ozekimessagein. " +
            "This allows you to do messaing from your database system.",
        Description100 = "With the help of this connection you can use a MySQL database server to send and receive messages.",
        Order = 53)]
    [OzA_NiceTypeName("MySQL", ShortName = "MySQL", LCFrist = "MySQL")]
    [OzA_Icon("OzDatabaseConnection_MySQL.svg", Mini16x16 = "OzDatabaseConnection_MySQLMini.svg")]
    public class OzC_DBMessaging_MySQL : OzC_DatabaseMessaging
    {
        public OzC_DBMessaging_MySQL()
            : base()
        {
            // Both settings go on ConfigOfDBConnection.DB, which comes from the base constructor,
            // so they replace whatever defaults the base set there.
            this.ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.MYSQL;
            this.ConfigOfDBConnection.DB.ConnectionDetails = new OzDatabaseConnStringGen_MySQL();
        }
        protected sealed override void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
            // DBType is set here rather than in the constructor, because DataContract
            // deserialization does not call constructors. Being sealed, this choice cannot be
            // replaced by a further subclass.
            this.ConfigOfDBConnection.DBType = typeof(OzC_Database_MySQL);
        }

        protected override string GetSampleTable()
        {
            // Both tables use an auto_increment int id as primary key and the utf8 charset, and
            // keep the send and receive times as varchar strings. Only the outgoing table has the
            // status and errormsg columns, which hold per-message delivery state.
            return @"
CREATE TABLE ozekimessagein (
    id int(11) NOT NULL auto_increment,
    sender varchar(255) default NULL,
    receiver varchar(255) default NULL,
    msg text default NULL,
    senttime varchar(100) default NULL,
    receivedtime varchar(100) default NULL,
    operator varchar(100) default NULL,
    msgtype varchar(160) default NULL,
    reference varchar(100) default NULL,
    PRIMARY KEY (id)
) charset=utf8; 
ALTER TABLE ozekimessagein ADD INDEX (id) ; 

CREATE TABLE ozekimessageout (
    id int(11) NOT NULL auto_increment,
    sender varchar(255) default NULL,
    receiver varchar(255) default NULL,
    msg text default NULL,
    senttime varchar(100) default NULL,
    receivedtime varchar(100) default NULL,
    reference varchar(100) default NULL,
    status varchar(20) default NULL,
    msgtype varchar(160) default NULL,
    operator varchar(100) default NULL,
    errormsg varchar(250) default NULL,
    PRIMARY KEY (id)
) charset=utf8;
ALTER TABLE ozekimessageout ADD INDEX (id);
";
        }
    }
}
