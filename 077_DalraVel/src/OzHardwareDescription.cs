namespace DalraVel
{
    /// <summary>
    /// This machine as the station ID sees it: the endpoint identifier is the hardware ID.
    /// </summary>
    public class OzHardwareDescription
    {
        public string EndpointIDentifier { get; private set; }

        public static OzHardwareDescription Create()
        {
            return new OzHardwareDescription { EndpointIDentifier = OzHardware.Instance.ID };
        }
    }
}
