namespace Ozeki
{
    using System;

    public class OzAppLabeling_WhiteLabel : OzAppLabeling
    {
        private static readonly object _sync = new object();
        static OzAppLabeling_WhiteLabel _instance = null;

        public override string BrandName
        {
            // Returns an empty string rather than null, so callers get a usable value with no
            // brand text.
            get { return ""; }
        }

        public override string ProductName
        {
            get { return "White Label"; }
        }

        public override Type AppType
        {
            get { return typeof( OzAppWhiteLabel ); }
        }

        public override string Website
        {
            get { return "www.contoso.example"; }
        }

        public override string Email
        {
            get { return "info@contoso.example"; }
        }

        public override string ProductDescription
        {
            get { return "The White Label app makes it possible to modify the brand name, server url and other propertis related to the product branding."; }
        }

        public override string Icon
        {
            get { return "OzAppCertManager_desktop.svg"; }
        }

        public override string Copyright
        {
            // The end of the year range comes from the machine's current local year on every read,
            // so the text changes at a year change without a restart.
            get { return "©2000-" + DateTime.Now.ToString( "yyyy" ) + " Contoso Ltd."; } 
        }

        public static OzAppLabeling_WhiteLabel Instance
        {
            get
            {
                // Double-checked lock: the outer test skips locking once the object exists, and
                // the inner test under _sync stops two threads that both saw null from creating
                // two objects.
                if ( _instance == null )
                {
                    lock ( _sync )
                    {
                        if ( _instance == null )
                        {
                            _instance = new OzAppLabeling_WhiteLabel();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzAppLabeling_WhiteLabel()
        {
        }
    }
}
