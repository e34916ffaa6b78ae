/*
 * Shows the robot developer config manager's admin view as a full-width settings page.
 */
namespace Ozeki
{
    public class Page_RobotController_Settings : OzGPC_List
    {
        public Page_RobotController_Settings()
        {
            CSS.Box.Width = "100%";
            CSSUpdate();

            Add(OzAppRobotDeveloper_ConfigManager.Instance.Admin());
        }
    }
}
