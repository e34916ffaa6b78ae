// Namespaces that the SMS files name in their using lines but that hold no type here: their types
// are in the namespace Ozeki itself. Declaring them lets those using lines compile. (Ozeki.Data,
// Ozeki.Log, Ozeki.Database and Ozeki.Libs.Rest.List are not declared: their using lines were
// dropped instead, as such names could stand in the way of real ones.)
namespace Ozeki.Ext.Sms { }
namespace Ozeki.GenericUi { }
namespace Ozeki.Gui.Common.WinForms.Controls.GridPropertyControl { }
namespace Ozeki.Libs.MessageQueue { }
namespace Ozeki.Libs.PDUParsers.Binary { }
namespace Ozeki.Libs.Rest.Forms { }
namespace Ozeki.Libs.Win32 { }
namespace Ozeki.Libs.WinForms.Events { }
namespace Ozeki.Libs.WinForms.Forms.TypeSelector { }
namespace Ozeki.SMSGateway.UI { }
namespace QUpnp { }
namespace QWeb { }
namespace Qio { }
