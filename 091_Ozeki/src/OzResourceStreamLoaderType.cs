/*
 * Try-pattern signature for a resource name: a bool result plus an out Stream that may be null.
 */
using System.IO;

namespace Ozeki;

public delegate bool OzResourceStreamLoaderType(string resourceName, out Stream? resource);
