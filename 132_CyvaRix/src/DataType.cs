/*
 * Chooses the file format for the Export and Import operations.
 */
namespace CyvaRix
{
    public enum DataType
    {
        Excel,
        Csv,
        Xml,
    }
}
