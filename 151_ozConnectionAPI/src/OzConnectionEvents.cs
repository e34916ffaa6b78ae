using CyneTra;

namespace ozConnectionAPI {
}
