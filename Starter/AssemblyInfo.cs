using System.Runtime.CompilerServices;

// The starter's own OzProgram is internal, so the Server, which references the starter, sees only
// its own OzProgram; the starter's tests still reach it.
[assembly: InternalsVisibleTo("Starter.Tests")]
