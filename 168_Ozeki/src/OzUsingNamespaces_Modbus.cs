// Namespaces the Modbus files name in using lines; nothing of them is used.
namespace OzHtmlControlExt { }
namespace Ozeki.Log { }
namespace Ozeki.Network.Base { }
namespace Ozeki.Network.P2P { }
