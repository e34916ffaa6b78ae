// Namespaces that the chat server and chat GUI files (173, 121, 171, 072) name in their using
// lines but that hold no type: the types are in the namespace Ozeki itself. Declaring them lets
// those using lines compile (as 120's OzUsingNamespaces.cs does for the kernel).
namespace Ozeki.Ext.P2P.GUI { }
namespace Ozeki.Ext.P2P.QuickAccess { }
namespace Ozeki.Ext.P2P.S2S { }
namespace Ozeki.Ext.P2P.Server { }
namespace Ozeki.Ext.P2P.Server.Messages { }
namespace Ozeki.Ext.P2P.ShareConnection { }
namespace Ozeki.Ext.P2P.Transport { }
namespace Ozeki.P2P { }
namespace VoIPToDIDControl.GUI { }
namespace OzDev.GUI.HTML { }
namespace OzDev.GUI.HTML51 { }
namespace OzDev.GUI.OzCSS { }
namespace OzDev.GUI.OzGSM { }
namespace OzDev.GUI.OzIcon { }
namespace OzDev.IO { }
namespace OzDev.Resources { }
namespace OzShare.Client { }
namespace Ozeki.Libs.Rest.Events { }
