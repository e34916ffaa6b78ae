// Namespace the GPS protocol names in a using line; nothing of it is used.
namespace Ozeki.Media.MediaHandlerElements { }
