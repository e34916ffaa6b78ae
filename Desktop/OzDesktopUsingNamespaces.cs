// Namespaces that the Windows-only parts name in their using lines but that hold no type: the
// types they once held are in the namespace Ozeki itself (as 120's OzUsingNamespaces.cs does for
// the kernel's).
namespace Ozeki.Desktop { }
namespace Ozeki.TrayIcon.Extension.Browser { }
namespace Ozeki.TrayIcon.Extension.Browser.Webserver { }
namespace Ozeki.Libs.Win32 { }
namespace Ozeki.Libs.EmbeddedForm { }
// Declared in the Server too, but a namespace without types does not reach another assembly.
namespace Ozeki.Common.Platform.Windows { }
