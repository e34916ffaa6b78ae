namespace ozApplicationAPI {

    // This is the description of the application (service) shown in the list of installable services
    public class OzApplicationDescription {
        public int Order;
        public string ServiceName = "Sample Service";
        public string ServiceIcon80X56 = "appicon.gif";
        public string ServiceDescription = "This is a sample service";
        public string ServiceDescriptionShort = "This is a sample service";
        public string ServiceGroup = "Application interfaces";
        public string LicenceName = "ALL";
    }
}
