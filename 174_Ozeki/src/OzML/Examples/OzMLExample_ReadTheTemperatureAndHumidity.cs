/*
 * Supplies a sample script with a repeating one-digit menu: key 1 queries a temperature sensor and
 * key 2 a humidity sensor. Each branch sends "read" and speaks the reply.
 */
using Ozeki.OzML.Commands;

namespace Ozeki.OzML.Examples;

[OzA_NiceTypeName("Read the temperature and humidity")]
class OzMLExample_ReadTheTemperatureAndHumidity : OzApi_Example
{
    public override string Description
    {
        get
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// UserInput wraps the menu, while SendMsg and WaitForMsg talk to the sensors.
    /// </summary>
    public override List<Type> CommandTypes
    {
        get
        {
            return new List<Type>
            {
                typeof(OzApi_Command_UserInput),
                typeof(OzApi_Command_Speak),
                typeof(OzApi_Command_SendMsg),
                typeof(OzApi_Command_WaitForMsg)
            };
        }
    }

    public override string Example
    {
        get
        {
            // UserInput waits 10 seconds for a digit and, because repeat is set, replays the
            // prompt. Each branch pairs SendMsg and WaitForMsg on the same connection name, so
            // $Text is the answer from the sensor that was asked.
            return @"<Response>
   <Speak>Welcome to our temperature and humidity sensor service.</Speak>
  
   <UserInput timeout='10' repeat='true' digits='1'>
        <InitialCommands>
            <Speak>Please press 1 for temperature, 2 for humidity.</Speak>
        </InitialCommands>
        <Inputs>
            <Input key='1'>
                 <Speak>Reading the temperature. Please wait.</Speak>
   				 <SendMsg ToConnection='TemperatureSensor_1@localhost'>read</SendMsg>
    			 <WaitForMsg FromConnection='TemperatureSensor_1@localhost' Timeout='10'/>
    			 <Speak>The temperature is $Text degrees celsius.</Speak>
            </Input>
            <Input key='2' >
                 <Speak>Reading the humidity.Please wait.</Speak>
   				 <SendMsg ToConnection='HumiditySensor_1@localhost'>read</SendMsg>
                 <WaitForMsg FromConnection='HumiditySensor_1@localhost' Timeout='10'/>
                 <Speak>The humidity is $Text percent.</Speak>
            </Input>
        </Inputs>
    </UserInput>
</Response>";
        }
    }
}
