/*
 * A dialog window that wraps an open/save file manager panel for a given dialog type, file name,
 * folder and content. The constructor stores these values before Init builds the title and the
 * panel, and only after that wires the panel's Cancel button to hide this dialog. ChangeType
 * switches between open and save and updates the title, the submit label and the extension label.
 * Just before a save dialog is shown, the panel gets the current FileName and its option is set.
 */
using System.Collections.Generic;
using Ozeki.Ext.FileManagerLib;

namespace Ozeki
{
    public class OzGPC_OpenSaveDialog : OzGPC_DialogWindow
    {
        protected override List<OzHtmlHead> HeadElements()
        {
            var e = base.HeadElements();
            e.Add(new OzHtmlHead_CSS("FileDialog.css"));
            e.Add(new OzHtmlHead_CSS("FileManagerOpenSave.css"));
            e.Add(new OzHtmlHead_Script("FileManagerOpenSave.js"));
            return e;
        }

        public OzGPC_OpenSaveDialog() : this(OzOpenSaveDialogType.Open, "", "", "")
        {
        }

        public OzGPC_OpenSaveDialog(OzOpenSaveDialogType type, string fileContent = "",
                                    string fileName = "", string folderPath = "")
        {
            // These must be set before Init, because CreateTitle and CreateContent read _type,
            // FileName and _folderPath.
            FileContent = fileContent;
            FileName = fileName;
            _folderPath = folderPath;
            _type = type;
            Init();
            OnLoad += " OnOpenSaveLoaded();";
        }

        /// <summary>
        /// Created by CreateContent and set to null by Dispose.
        /// </summary>
        public OzGPC_FileManager_OpenSave OpenSave;
        public string FileContent;
        public string FileName;
        private OzOpenSaveDialogType _type;
        private string _folderPath;
        private OzGPC_Label _title;

        private void Init()
        {
            AddClass("FileDialog FileOpenSaveDialog");
            Title = CreateTitle();
            Content = CreateContent();
            // Depends on CreateContent, called just above, having assigned OpenSave.
            OpenSave.Cancel.JS.Script.OnClick.Function =
                new OzJSFunction($"hideDialog({this.ID}, '{ExitPrompt}');");
        }

        public void ChangeType(OzOpenSaveDialogType type)
        {
            // Asking for the current type does nothing.
            if (_type == type)
                return;

            _type = type;
            if (_title != null)
            {
                _title.Text = OzA_NiceTypeName.Get(_type);
                _title.Refresh();
            }

            // The title is updated even without a panel. In that case the panel keeps its old type
            // and labels.
            if (OpenSave == null || OpenSave.Submit == null)
                return;

            OpenSave.Type = type;
            OpenSave.Submit.Label = OzA_NiceTypeName.Get(type);
            OpenSave.Submit.Refresh();
            OpenSave.SetFileExtLabel();
        }

        private OzGPC CreateTitle()
        {
            var title = new OzGPC_List {Orientation = OzListItemType.Horizontal, ItemDistance = "5px"};
            title.AddClass("FileDialogHeader");
            var headerImage = new OzGPC_Image("file_icon.svg");
            headerImage.CSS.Box.Width = "16px";
            headerImage.CSS.Box.Height = "16px";
            headerImage.CSSUpdate();
            title.Add(headerImage);
            _title = title.Add_Label(OzA_NiceTypeName.Get(_type));
            return title;
        }

        private OzGPC CreateContent()
        {
            OpenSave = new OzGPC_FileManager_OpenSave(_type, FileName, _folderPath);
            OpenSave.CSS.Box.Height = "550px";
            OpenSave.CSSUpdate();
            return OpenSave;
        }

        public override void Show(OzGPC owner = null)
        {
            selectOptionByFilePath();
            base.Show(owner);
        }

        public override void Show(OzHttpRequestParams request, OzGPC owner = null)
        {
            selectOptionByFilePath();
            base.Show(request, owner);
        }

        /// <summary>
        /// FileName is public and may change after construction, so it is pushed to the panel on
        /// every show. Open dialogs skip this step.
        /// </summary>
        private void selectOptionByFilePath()
        {
            if (_type != OzOpenSaveDialogType.Save)
                return;
            if (OpenSave == null)
                return;

            OpenSave.SetFileName(FileName);
            OpenSave.SetOption();
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            // Disposes the owned panel and title label before the base window. The lock and second
            // check make this run only once.
            lock (SYNC)
            {
                if (IsDisposed)
                    return;
                if (OpenSave != null)
                {
                    OpenSave.Dispose();
                    OpenSave = null;
                }

                if (_title != null)
                {
                    _title.Dispose();
                    _title = null;
                }

                base.Dispose();
            }
        }
    }
}
