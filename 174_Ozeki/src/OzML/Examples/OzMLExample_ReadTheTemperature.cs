/*
 * Supplies a sample script that announces a wait and sends "read" to a sensor connection. It then
 * waits up to 10 seconds for the reply and speaks the reply text through $Text.
 */
using Ozeki.OzML.Commands;

namespace Ozeki.OzML.Examples;

[OzA_NiceTypeName("Read the temperature")]
class OzMLExample_ReadTheTemperature : OzApi_Example
{
    public override string Description
    {
        get
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// The command types the sample script uses.
    /// </summary>
    public override List<Type> CommandTypes
    {
        get
        {
            return new List<Type>
            {
                typeof(OzApi_Command_Delay),
                typeof(OzApi_Command_SendMsg),
                typeof(OzApi_Command_WaitForMsg),
                typeof(OzApi_Command_Speak),
            };
        }
    }

    public override string Example
    {
        get
        {
            // A two-second Delay comes before the first Speak. $Text is filled from the message
            // that WaitForMsg receives.
            return @"<Response>
    <Delay>2</Delay>
    <Speak>Reading the temperature. Please wait.</Speak>
    <SendMsg ToConnection='TemperatureSensor_1@localhost'>read</SendMsg>
    <WaitForMsg FromConnection='TemperatureSensor_1@localhost' Timeout='10'/>
    <Speak>The temperature is $Text degrees celsius.</Speak>
</Response>";
        }
    }
}
