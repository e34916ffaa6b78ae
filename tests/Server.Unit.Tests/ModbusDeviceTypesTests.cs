using System.Reflection;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

public class ModbusDeviceTypesTests
{
    /// <summary>
    /// A Modbus device is a connection the Control Panel creates (Sensor connection > Modbus device)
    /// before a Modbus connection's Devices tab can choose it.
    /// </summary>
    [Fact]
    public void ModbusDevicesAreOfferedAmongSensorConnectionsWithTheRelay()
    {
        typeof(OzFeatureModbus).GetMethod("DoRegisterTypes", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(OzFeatureModbus.Instance, null);

        Assert.Contains(typeof(OzC_ModbusDev), OzTypeSelector_Reg<OzC_Sensor>.GetRegisteredTypeList());
        Assert.Contains(typeof(OzDeviceModbus_Relay), OzTypeSelector_Reg<OzC_ModbusDev>.GetRegisteredTypeList());
    }
}
