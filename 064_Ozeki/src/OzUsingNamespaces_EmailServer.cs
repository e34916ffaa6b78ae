// Namespaces the e-mail server files name in their using lines; their classes are in namespace Ozeki.
namespace Ozeki.DB.Config { }
namespace Ozeki.Mac { }
namespace Ozeki.Ext.Email { }
namespace Ozeki.Network.Email { }
namespace Ozeki.Mac.Authentication { }
