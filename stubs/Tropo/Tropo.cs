// Stand-in for the Tropo WebAPI C# library the Tropo driver was built with (its Tropo class and
// the CreateSession helper), which no served package provides. CreateSession builds the session
// API URL that the driver then loads as XML, as that library did.
namespace ozDrvTropo.Tropo
{
    public class Tropo
    {
        public string SessionUrl { get; set; }

        public Tropo()
        {
            SessionUrl = "https://api.tropo.com/1.0/sessions";
        }
    }
}
