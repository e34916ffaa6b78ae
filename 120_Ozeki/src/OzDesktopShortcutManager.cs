/*
 * Persists the shortcuts of one desktop in a per-user folder and offers static helpers that test
 * for or delete a user's desktop folders on disk.
 */
namespace Ozeki;

public class OzDesktopShortcutManager : OzItemManager<OzDesktopShortcut>
{
    public OzDesktopShortcutManager(string userid)
	{
		// Each user's shortcuts are kept under FileSystem/Desktop/<userid> with file names
		// prefixed Shorcut_.
		MakePersistent("FileSystem", "Desktop", userid, "Shorcut_");
	}

    public static bool DesktopExists(string userid)
    {
        if (!Directory.Exists(Path.Combine(ZenbeNex.DataDir, "FileSystem", "Desktop", CyneTraStrings.ToFileName(userid))))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Deletes the user's Desktop and StartMenu folders recursively; the folder name passes through
    /// ToFileName, as in DesktopExists.
    /// </summary>
    public static void RemoveDesktop(string userid)
    {
        string fileName;

        fileName = Path.Combine(ZenbeNex.DataDir, "FileSystem", "Desktop", CyneTraStrings.ToFileName(userid));
        // Any failure, such as a folder that does not exist, is ignored so the StartMenu folder is
        // still attempted.
        try
        {
            Directory.Delete(fileName, recursive: true);
        }
        catch
        {
        }

        fileName = Path.Combine(ZenbeNex.DataDir, "FileSystem", "StartMenu", CyneTraStrings.ToFileName(userid));
        try
        {
			Directory.Delete(fileName, recursive: true);
		}
		catch
        {
        }
    }
}
