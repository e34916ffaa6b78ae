namespace Ozeki
{
    /// <summary>
    /// How the component instances of a page are kept: per browser session, per URL, per app,
    /// per user, or one for everyone.
    /// </summary>
    public enum OzSessionType
    {
        Normal,
        SessionBased,
        URLBased,
        UrlBased_DestroyOnPageClose,
        PerApp,
        PerUser,
        User,
        Single,
        PartialSingleton,
        Public,
        Services,
        Asp,
        ActivatedPageSession,
        DownloadBased,
        Dynamic,
        GroupAdministrators,
        MultiPage,
        PageParameter
    }
}
