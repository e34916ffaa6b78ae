namespace Ozeki;

/// <summary>
/// Hidden is 0, so an unset value means hidden.
/// </summary>
public enum OzVisibility : byte {

    [OzA_NiceTypeName("Hidden")]
    Hidden,

    [OzA_NiceTypeName("Visible")]
    Visible,

    [OzA_NiceTypeName("Conditional visibility")]
    VisibleOnCondition,

    [OzA_NiceTypeName("Visible to guests")]
    Guest,

    [OzA_NiceTypeName("Visible to logged-in users")]
    LoginRequired,

    [OzA_NiceTypeName("Visible to administrators")]
    AdminOnly,

    [OzA_NiceTypeName("Visible to system users")]
    SystemUsersOnly

}

/// <summary>
/// Who a visibility lets see a page, a menu entry or a tab. Guest, LoginRequired, AdminOnly and
/// SystemUsersOnly name their audience; the other values name none and leave it to the user
/// groups of the page.
/// </summary>
public static class OzVisibilityAudience
{
    public static bool NamesAudience(this OzVisibility visibility)
    {
        return visibility == OzVisibility.Guest || visibility == OzVisibility.LoginRequired
            || visibility == OzVisibility.AdminOnly || visibility == OzVisibility.SystemUsersOnly;
    }

    /// <summary>
    /// An empty user ID is a visitor who is not logged in. Values that name no audience admit
    /// everybody.
    /// </summary>
    public static bool Admits(this OzVisibility visibility, string userID)
    {
        bool loggedIn = !string.IsNullOrEmpty(userID);
        switch (visibility)
        {
            case OzVisibility.LoginRequired: return loggedIn;
            case OzVisibility.AdminOnly: return loggedIn && OzUserGroupManager.Instance.IsAdministrator(userID);
            case OzVisibility.SystemUsersOnly: return loggedIn && (OzUserGroupManager.Instance.IsAdministrator(userID) || OzUserGroupManager.Instance.IsSystemUser(userID));
            default: return true;
        }
    }
}
