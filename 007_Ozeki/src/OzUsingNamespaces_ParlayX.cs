// A namespace that the ParlayX feature names in a using line but that holds no type: its types
// are in the namespace Ozeki itself. Declaring it lets that using line compile.
namespace Ozeki.Src.MyFeatures { }
