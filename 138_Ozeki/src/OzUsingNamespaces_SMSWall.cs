// Namespaces that the SMS Wall's files name in their using lines but that hold no type: the
// types they once held are in the namespace Ozeki itself. Declaring them lets those using lines
// compile.
namespace Ozeki.Ext.SMS { }
namespace Ozeki.Ext.System { }
