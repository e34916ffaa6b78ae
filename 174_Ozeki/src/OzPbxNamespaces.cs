// Namespaces the phone system's files name in using lines whose types now live elsewhere in the tree
// (as 120 does with Ozeki.Common.Ozeki.Attributes).
namespace Ozeki.LogSource { }
namespace Ozeki.Logs { }
namespace Ozeki.Net { }
namespace Ozeki.OzAttribute { }
namespace Ozeki.OzML.Inputs { }
namespace Ozeki.Media.Implementation { }
namespace Ozeki.Api.Http { }
