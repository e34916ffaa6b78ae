// Namespaces that the file manager's files (and the parts that use it) name in their using
// lines but that hold no type: the types they once held are in the namespace Ozeki itself.
// Declaring them lets those using lines compile.
namespace Ozeki.Ext.FileManager { }
namespace Ozeki.Ext.FileManagerLib { }
namespace Ozeki.FileManager { }
namespace Ozeki.GraphicalPageContent { }
namespace Ozeki.Html5 { }
namespace Ozeki.Meta { }
namespace Ozeki.OzScriptLib { }
namespace Ozeki.UI.SiteMap { }
namespace Ozeki.WebGUI { }
