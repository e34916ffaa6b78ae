// A namespace that a Snap file names in its using lines but that holds no type: the file manager's
// types it once held are in the namespace Ozeki itself.
namespace FenreRa.FileManager { }
