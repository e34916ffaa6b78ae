// Part of the stand-in for the Tropo WebAPI C# library (see Tropo.cs).
namespace ozDrvTropo.Tropo
{
    /// <summary>
    /// One side of a session: the number (Id) and how it is reached.
    /// </summary>
    public class Endpoint
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Channel { get; set; }
        public string Network { get; set; }
    }
}
