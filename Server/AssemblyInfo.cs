using System.Runtime.CompilerServices;

// Most classes of the parts are internal (no access modifier); the Server's unit tests reach them.
[assembly: InternalsVisibleTo("Server.Unit.Tests")]
// The Server tests put connections of internal kinds (e.g. the Galrotro client) into the store.
[assembly: InternalsVisibleTo("Server.Tests")]
