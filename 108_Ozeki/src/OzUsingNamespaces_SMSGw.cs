// Namespaces that the SMS Gateway files name in their using lines but that hold no type here: their
// types are in the namespace Ozeki itself. Declaring them lets those using lines compile.
// (Ozeki.System and Ozeki.Ext.System are not declared: their using lines were dropped instead, as
// such names would stand in the way of the System namespace.)
namespace Ozeki.Export { }
namespace Ozeki.Ext.HLR { }
namespace Ozeki.Ext.SMS { }
namespace Ozeki.Ext.SMS.HLR { }
namespace Ozeki.Mobile { }
namespace Ozeki.SMS { }
namespace Ozeki.Voice { }
