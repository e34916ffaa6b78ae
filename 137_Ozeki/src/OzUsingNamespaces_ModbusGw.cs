// Namespaces the Modbus Gateway app names in using lines; nothing of them is used.
namespace Ozeki.Libre.ModbusGateway4 { }
namespace Ozeki.LIB.SMSWEB { }
