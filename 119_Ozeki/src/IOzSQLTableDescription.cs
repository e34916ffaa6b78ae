/*
 * Describes a table entry through six read-only string properties.
 */
namespace Ozeki
{
    public interface IOzSQLTableDescription
    {
        string Field { get; }
        string Type { get; }
        string Null { get; }
        string Key { get; }
        string Default { get; }
        string Extra { get; }
    }
}
