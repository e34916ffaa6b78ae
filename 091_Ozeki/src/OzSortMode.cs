/*
 * Sort timing choice, DuringQuery (0) or AfterQuery (1), with explicit values.
 */
namespace Ozeki;

public enum OzSortMode {
    DuringQuery = 0,
    AfterQuery = 1
}
