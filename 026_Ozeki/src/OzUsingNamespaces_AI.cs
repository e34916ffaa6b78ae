// Namespaces that the AI parts name in their using lines but that hold no type: their types are in
// the namespace Ozeki itself.
namespace Ozeki.AI { }
namespace Ozeki.Ext.AI { }
namespace Ozeki.GGUF.AI { }
namespace OzGPCTools { }
namespace Ozeki.Network { }
