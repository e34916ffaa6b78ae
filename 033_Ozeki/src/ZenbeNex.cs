/*
 * Declares the operations a file context menu must offer on the selected file or files, and an
 * enum that tells open dialogs from save dialogs.
 */
namespace Ozeki
{
  public interface IOzFileContextMenuHandler
  {
    OzFM GetSelectedFile();

    void OpenFile(OzFM fm, OzHttpRequestParams request);

    void DownloadFile(OzFM fm, OzHttpRequestParams request);

    void RenameFile(string value);

    void CopyToClipboard(OzFM_FileAction action);

    void DeleteSelectedFiles();

    void CreateNewDirectory(string newFolder = null);

    void PasteToFolder();

    void ShowProperties();
  }

  /// <summary>
  /// Stored as a byte, and each value carries its display name.
  /// </summary>
  public enum OzOpenSaveDialogType : byte
  {
    [OzA_NiceTypeName("Open")]
    Open,

    [OzA_NiceTypeName("Save")]
    Save
  }
}
