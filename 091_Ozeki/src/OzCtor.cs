namespace Ozeki {
    /// <summary>
    /// Creates a GPC object.
    /// </summary>
    public delegate OzGPC OzCreateGPC();
}
