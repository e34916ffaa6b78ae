/*
 * Defines the MySQL variant of the database calls extension. The constructor switches the shared
 * connection settings to MySQL and fills in default server, database and login values. The init
 * hook binds the MySQL database class. GetSampleTable hands out a setup script whose database,
 * user and password match those defaults. The type also implements PBX.IOzPbxExtensionWithNumber,
 * and its DataContract name keeps persisted instances mapped to this class.
 */
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// These attributes control how the type is shown and stored. The nice name and icons label it
    /// in selection lists, and Order ranks it among the other database call types. The DataContract
    /// Name and Namespace fix the serialized contract, so saved configurations resolve back to this
    /// class only while these strings stay unchanged.
    /// </summary>
    [OzA_NiceTypeName("MySQL Calls", ShortName="MySQL", LCFrist="MySQL")]
    [OzA_Icon("OzDatabaseConnection_MySQL.svg", Mini16x16="OzDatabaseConnection_MySQLMini.svg")]
    [DataContract(Name="OzC_DBCalls_MySQL", Namespace="Ozeki")]
    [OzA_Description(
        Description="Setup two database tables in your database server: ozekicallsout and ozekicallsin. Ozekicallsout will be use for making automated calls, the other will be used for receiving calls. To make a call, insert an OZML script into the ozekicallsout table, the phone system will be pick it up and make the call according to the script. When an incoming call comes in Ozeki will look for a script in the ozekicallsin table.",
        Description100="With the help of this connection you can use your database server to make and receive phone calls",
        DescriptionTitle="SQL messaging",
        Order=53
        )]

    public class OzC_DBCalls_MySQL :
    OzC_DatabaseCalls,
    PBX.IOzPbxExtensionWithNumber
    {
        /// <summary>
        /// Replaces the base connection details with a MySQL generator filled with defaults. These
        /// are the same database name, user and password that the sample script creates and grants,
        /// so running that script unchanged gives a database this configuration can reach.
        /// </summary>
        public OzC_DBCalls_MySQL()
        {            
            this.ConfigOfDBConnection.DB.ConnectionType = OzDatabaseConnectionType.MYSQL;  
            OzDatabaseConnStringGen_MySQL mysql = new OzDatabaseConnStringGen_MySQL();
            mysql.Server = "localhost";
            mysql.Database = "ozekidb";
            mysql.UserID = "ozekiuser";
            mysql.Password = "ozekipass";            
            this.ConfigOfDBConnection.DB.ConnectionDetails = mysql;            
        }

        /// <summary>
        /// createAction is not read, so every call assigns the same database class; being sealed,
        /// no subclass can bind another database type.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated5(OzCreateAction createAction)
        {
            this.ConfigOfDBConnection.DBType = typeof(OzC_Database_MySQL);
        }

        /// <summary>
        /// Returns a fixed verbatim string, so quotes appear doubled and the OzML markup is
        /// entity-escaped (&amp;lt; for &lt;) rather than raw. The script creates the database, the
        /// user and three tables. It then gives examples: three outbound rows whose msg holds, in
        /// turn, inline OzML, a file path and the id 1 of a row in ozekicallscripts, plus an
        /// inbound script row whose phonenumber is 'default'.
        /// </summary>
        protected override string GetSampleTable()
        {
            return
@"

// *******************************************
// Create the database 
// *******************************************

create database ozekidb;
create user 'ozekiuser'@'localhost' identified by 'ozekipass';
grant all privileges on ozekidb.* to 'ozekiuser'@'localhost';
flush privileges;

use ozekidb;

// *******************************************
// Create the database table layout
// *******************************************

CREATE TABLE ozekicallsin (
    id int(11) NOT NULL auto_increment,
    caller varchar(255) default NULL,
    dialed varchar(255) default NULL,
    msg text default NULL,
    starttime varchar(40) default NULL,
    endtime varchar(40) default NULL,
    ringduration varchar(40) default NULL,
    talkduration varchar(40) default NULL,
    callid varchar(100) default NULL,
    status varchar(40) default NULL,
    errormsg varchar(1024) default NULL,
    operator varchar(100) default NULL,
    PRIMARY KEY (id)
) charset=utf8; 
ALTER TABLE ozekicallsin ADD INDEX (id) ; 

CREATE TABLE ozekicallsout (
    id int(11) NOT NULL auto_increment,
    sender varchar(255) default NULL,
    receiver varchar(255) default NULL,
    msg text default NULL,
    callid varchar(255) default NULL,
    startime varchar(40) default NULL,
    endtime varchar(40) default NULL,
    status varchar(40) default NULL,
    talkduration varchar(40) default NULL,
    ringduration varchar(40) default NULL,
    operator varchar(100) default NULL,
    errormsg varchar(1024) default NULL,
    PRIMARY KEY (id)
) charset=utf8;
ALTER TABLE ozekicallsout ADD INDEX (id);

CREATE TABLE ozekicallscripts (
    id int(11) NOT NULL auto_increment,
    msg text,
    phonenumber varchar(40) default NULL,
    PRIMARY KEY (id)
) charset=utf8; 
ALTER TABLE ozekicallscripts ADD INDEX (id) ; 

// *******************************************
// How to make a call: example 1
// The script is in the ozekicallsout table
// *******************************************

INSERT INTO ozekicallsout (status,receiver,msg)
VALUES ('send','101','
&lt;?xml version=""1.0""?&gt;
&lt;Response&gt;
	&lt;Request&gt;
        &lt;OnAnswered&gt;
            &lt;Speak Party=""caller""&gt;You will get dtmf keys 123.&lt;/Speak&gt;
            &lt;SendDTMF Party=""caller"" Keys=""123""&gt;&lt;/SendDTMF&gt;
            &lt;Hangup/&gt;
        &lt;/OnAnswered&gt;
    &lt;/Request&gt;
&lt;/Response&gt;
');

// *******************************************
// How to make a call: example 2
// The script is in a file on drive C
// *******************************************

INSERT INTO ozekicallsout (status,receiver,msg) VALUES ('send','101','C:\ozml\script.ozml');

// *******************************************
// How to make a call: example 3
// The script is in the ozekicallscripts table
// *******************************************

INSERT INTO ozekicallscripts (id,msg)
VALUES ('1','
&lt;?xml version=""1.0""?&gt;
&lt;Response&gt;
	&lt;Request&gt;
        &lt;OnAnswered&gt;
            &lt;Speak Party=""caller""&gt;You are using call script 1. Thank you for the call. &lt;/Speak&gt;
            &lt;Hangup/&gt;
        &lt;/OnAnswered&gt;
    &lt;/Request&gt;
&lt;/Response&gt;
');

INSERT INTO ozekicallsout (status,receiver,msg) VALUES ('send','101','1');

// *******************************************
// How to serve an inbound call with a script
// The script is in the ozekicallscripts table
// *******************************************

INSERT INTO ozekicallscripts (id,phonenumber,msg)
VALUES ('2','default','
&lt;?xml version=""1.0""?&gt;
&lt;Response&gt;
    &lt;Speak Party=""caller""&gt;You are using call script 2. Thank you for calling. &lt;/Speak&gt;
    &lt;Hangup/&gt;
&lt;/Response&gt;
');

";
        }
    }

}
