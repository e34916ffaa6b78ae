/*
 * Try-pattern signature: a bool result plus an out embedded resource that may be null.
 */
namespace Ozeki;

public delegate bool OzResourceFileLoaderType(string resourceName, out OzEmbeddedResource? resource);
