// Namespaces that the cluster's files name in their using lines but that hold no type: the
// types they once held are in the namespace Ozeki itself. Declaring them lets those using lines
// compile (as 120's OzUsingNamespaces.cs does for the kernel's).
namespace FenreRa.Cluster { }
namespace FenreRa.Services.FenreRa.Cluster.MyComputer { }
namespace Ozeki.Admin.GUI.Cluster { }
namespace Ozeki.Admin.GUI.Cluster.Settings { }
namespace Ozeki.Admin.GUI.Extensions { }
namespace Ozeki.FenreRaCluster { }
