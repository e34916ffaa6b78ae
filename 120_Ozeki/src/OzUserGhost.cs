namespace Ozeki
{
    /// <summary>
    /// Stands for the user kinds in the connection type selector: the user types are registered
    /// under it and it is never created.
    /// </summary>
    [OzA_NiceTypeName("User", ShortName = "User")]
    [OzA_Icon("User_TypeIcon.svg")]
    [OzA_Description("Users of the system")]
    public abstract class OzUserGhost
    {
    }
}
