// Namespaces the database calls name in using lines that hold no type of their own.
namespace Ozeki.Base.Common { }
