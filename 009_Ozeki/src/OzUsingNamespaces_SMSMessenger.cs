// Namespaces that the SMS Messenger's files name in their using lines but that hold no type
// here: the types they once held are in the namespace Ozeki itself. Declaring them lets those
// using lines compile.
namespace ShowerMat { }
