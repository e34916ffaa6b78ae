/*
 * Robot controller message box that passes its text and type to the file manager box, with an
 * empty second argument.
 */
namespace Ozeki
{
    class OzGPC_RobotController_MessageBox : OzGPC_FileManager_MessageBox
    {
        public string MessageBoxName;

        public OzGPC_RobotController_MessageBox(string text, OzMessageBoxType type)
            : base(text, string.Empty, type)
        {
        }
    }
}
