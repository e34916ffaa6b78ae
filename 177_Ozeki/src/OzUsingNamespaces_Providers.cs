// Namespaces that the provider files name in their using lines but that hold no type they use.
// Declaring them lets those using lines compile.
namespace Ozeki.VoIP { }
namespace System.Runtime.Remoting.Channels { }
