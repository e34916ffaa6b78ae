namespace ozAppORACLE
{
    /// <summary>
    /// The settings form of this application is the one of the SQL batch application (same
    /// connection string, batch size and update/reference switches), so it is taken from there.
    /// </summary>
    public class ConfigForm : fenriBex.ConfigForm
    {
    }
}
