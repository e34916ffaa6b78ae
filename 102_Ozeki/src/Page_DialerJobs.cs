namespace Ozeki
{
    /// <summary>
    /// The dialer jobs of a job manager: its grid and the form that creates a job (name, address
    /// book, content and connection, through OzGPC_DialerJobEditor_WithPreview).
    /// </summary>
    public class Page_DialerJobs<T> : Page_Manager<T> where T : OzDialerJob, new()
    {
        public Page_DialerJobs(OzDialerJobManager<T> manager) : base(manager)
        {
        }
    }
}
