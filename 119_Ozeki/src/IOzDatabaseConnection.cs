namespace Ozeki
{
    /// <summary>
    /// Marks a connection that runs SQL queries on a database (the database connections).
    /// </summary>
    public interface IOzDatabaseConnection
    {
    }
}
