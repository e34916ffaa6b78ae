// Namespaces of other programs that the chat core (069, 172) names only in using lines; empty here
// (like 120's OzUsingNamespaces.cs), so those lines compile.
namespace Ozeki.Entity { }
namespace Ozeki.Ext.P2P.Listen { }
namespace Ozeki.Ext.P2P.Ozeki { }
namespace Ozeki.Ext.P2P.Ozeki.Authentication { }
namespace Ozeki.Ext.P2P.Ozeki.Friends { }
namespace Ozeki.Ext.P2P.OnvifServer.Source.Api { }
namespace Ozeki.Ext.P2P.Simple { }
namespace Ozeki.Interface.App { }
namespace Ozeki.Libs.IndexDb { }
namespace Ozeki.Libs.MagicTcp { }
namespace Ozeki.Libs.Rsx { }
namespace Ozeki.Libs.Rsx.Xml { }
namespace Ozeki.RFC { }
