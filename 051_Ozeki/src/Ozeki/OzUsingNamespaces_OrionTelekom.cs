// A namespace that the Orion Telekom protocol's settings name in a using line but that holds no
// type in the Server: it is the older driver API's (151, built by Legacy). Declaring it lets that
// using line compile.
namespace ozConnectionAPI { }
