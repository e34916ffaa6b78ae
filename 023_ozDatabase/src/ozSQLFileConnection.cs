/*
 * Declares an empty connection type that ozSQLFileCommand keeps in its Connection property.
 */
using CyneTra;





namespace ozDatabase
{
    public class ozSQLFileConnection
    {
        public ozSQLFileConnection()
        {
        }
    }
}
