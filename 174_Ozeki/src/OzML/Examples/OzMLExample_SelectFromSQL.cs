/*
 * Supplies a sample script that sends a SQL query as a message to a database connection and speaks
 * the text of the reply.
 */
using Ozeki.OzML.Commands;

namespace Ozeki.OzML.Examples;

[OzA_NiceTypeName("Select from SQL")]
class OzMLExample_SelectFromSQL : OzApi_Example
{
    public override string Description
    {
        get
        {
            return string.Empty;
        }
    }

    public override List<Type> CommandTypes
    {
        get
        {
            return new List<Type>
            {
                typeof(OzApi_Command_Delay),
                typeof(OzApi_Command_Speak),
                typeof(OzApi_Command_SendMsg),
                typeof(OzApi_Command_WaitForMsg),
            };
        }
    }

    public override string Example
    {
        get
        {
            // The query travels as the SendMsg body. WaitForMsg then waits up to 10 seconds for
            // the answer from the same connection, whose text fills $Text.
            return @"<Response>
    <Delay>2</Delay>
    <Speak>Selecting data from an SQL database.</Speak>
    <SendMsg ToConnection='vir@localhost'>SELECT NOW()</SendMsg>
    <WaitForMsg FromConnection='vir@localhost' Timeout='10'/>
    <Speak>The date in the SQL database is is $Text</Speak>
</Response>";
        }
    }
}
