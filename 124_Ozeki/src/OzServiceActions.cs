namespace Ozeki
{
    /// <summary>
    /// What a program started elevated is asked to do; its nice name is the command line switch
    /// the starter reads (OzProgram.ParseArguments).
    /// </summary>
    public enum OzServiceActions
    {
        /// <summary>
        /// Starts the program again as a console application (after an update).
        /// </summary>
        [OzA_NiceTypeName("/run")]
        Restart
    }
}
