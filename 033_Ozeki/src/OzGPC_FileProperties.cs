/*
 * Builds a properties dialog for one file-manager item. The dialog has a title with icon and name,
 * a large icon-and-name row, and a table whose rows depend on whether the item is a directory, a
 * file or recent file, or a drive. The item is refreshed before anything is built. A folder's item
 * count is not known in advance, so a socket-enabled label is filled in as OnFolderContent events
 * arrive, and the handler unsubscribes itself on the final event. Drives get used, free and
 * capacity rows plus a pie chart of used against free space.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ozeki.Ext.FileManagerLib;
using Ozeki.OzScriptLib;

namespace Ozeki
{
    public class OzGPC_FileProperties : OzGPC_DialogWindow
    {
        /// <summary>
        /// May be null. When it is, the title, name row and properties builders all return null.
        /// </summary>
        private OzFM _fm;

        /// <summary>
        /// Set only for directories. It is filled later by the folder content handler.
        /// </summary>
        private OzGPC_Label _folderContains;

        protected override List<OzHtmlHead> HeadElements()
        {
            var e = base.HeadElements();
            e.Add(new OzHtmlHead_CSS("FileManagerHome.css"));
            e.Add(new OzHtmlHead_CSS("FileDialog.css"));
            return e;
        }

        public OzGPC_FileProperties(OzFM fm)
        {
            _fm = fm;
            Init();
        }

        private void Init()
        {
            // The item is refreshed before any of its properties is read for display.
            if (_fm != null)
            {
                _fm.FM_Refresh();
                _fm.FM_LazyRefresh();
            }
            AddClass("FileDialog");
            Title = CreateTitle();
            Content = CreateContent();
        }

        private OzGPC CreateTitle()
        {
            if (_fm == null)
                return null;
            var title = new OzGPC_List {Orientation = OzListItemType.Horizontal, ItemDistance = "4px"};
            title.AddClass("FileDialogHeader");
            var icon = _fm.GetIconPath();
            // When the item has no icon path, the title shows no image.
            if (!string.IsNullOrEmpty(icon))
            {
                var img = new OzGPC_Image(icon);
                img.CSS.Box.Width = "16px";
                img.CSS.Box.Height = "16px";
                img.CSSUpdate();
                title.Add(img);
            }
            var nameText = new OzGPC_Label(_fm.Name);
            nameText.AddClass("FileNameLabel");
            var descText = new OzGPC_Label("- properties");
            title.AddItems(nameText, descText);
            return title;
        }

        private OzGPC CreateContent()
        {
            var content = new OzGPC_List {ItemDistance = "5px"};
            content.CSS.Box.Width = "100%";
            content.CSSUpdate();
            content.Add(CreateFileName());
            content.Add(CreateProps());
            // Restyles the dialog's OK button with the file manager button class.
            OkBtn.Class = "FileManagerButton";
            return content;
        }

        private OzGPC CreateFileName()
        {
            if (_fm == null)
                return null;
            var fileName = new OzGPC_List {Orientation = OzListItemType.Horizontal, ItemDistance = "20px"};
            fileName.CSS.Box.Width = "100%";
            fileName.CSSUpdate();
            fileName.AddClass("FilePropertySeparator");
            var icon = _fm.GetIconPath();
            // Directories always show the open-folder icon in place of their own icon path.
            if (_fm.Type == OzFM_ItemType.Directory)
                icon = "folder_icon_open.svg";
            var img = new OzGPC_Image(icon);
            img.CSS.Box.Width = "35px";
            img.CSS.Box.Height = "35px";
            img.CSSUpdate();
            var nameText = new OzGPC_Label(_fm.Name);
            fileName.AddItems(img, nameText);
            return fileName;
        }

        private OzGPC CreateProps()
        {
            if (_fm == null)
                return null;

            // Any other item type gets no properties table.
            switch (_fm.Type)
            {
                case OzFM_ItemType.Directory:
                    return AddFolderProperties();
                case OzFM_ItemType.File:
                case OzFM_ItemType.RecentFile:
                    return AddFileProperties();
                case OzFM_ItemType.Drive:
                    return AddDriveProperties();
            }
            return null;
        }

        private OzGPC_Table CreateTable()
        {
            var table = new OzGPC_Table();
            table.CSS.Box.Width = "100%";
            table.CSS.Table.BorderCollapse = TableBorderCollapse.Collapse;
            table.CSSUpdate();
            return table;
        }

        private OzGPC AddFolderProperties()
        {
            var fod = _fm as OzFM_Directory;
            if (fod == null)
                return null;


            var table = CreateTable();
            // Socket-enabled because setFolderContentLabel later changes its text and calls
            // Socket.Refresh on it.
            _folderContains = new OzGPC_Label {SocketLinkEnabled = true};

            AddPropertiesRow(table, "Type:", "File folder");
            if (fod.ParentDir != null)
                AddPropertiesRow(table, "Location:", fod.ParentDir.AbsolutePath);
            // The handler is subscribed before GetFolderContent is called, so no content event
            // raised during that call is missed.
            fod.OnFolderContent += Folder_OnFolderContent;
            fod.GetFolderContent();
            AddPropertiesRow(table, "Contains:", _folderContains);
            AddRowSeparator(table);
            AddPropertiesRow(table, "Created:", fod.CreateDate.ToString());
            return table;
        }

        private void setFolderContentLabel(OzFolderContent content)
        {
            if (_folderContains == null)
                return;
            // Plural only above one: 3 files and 1 folder give "3 Files, 1 Folder".
            var files = $"{content.File} File{(content.File > 1 ? "s" : "")}";
            var folders = $"{content.Folder} Folder{(content.Folder > 1 ? "s" : "")}";
            _folderContains.Text = files + ", " + folders;
            _folderContains.Socket.Refresh();
        }


        private void Folder_OnFolderContent(object sender, OzFileSystemFolderContentArgs e)
        {
            // Each event's content replaces the label text. On the event marked IsEnd, the handler
            // unsubscribes from the sending directory but still applies that last content.
            if (e.IsEnd)
            {
                var fed = sender as OzFM_Directory;
                if (fed != null)
                    fed.OnFolderContent -= Folder_OnFolderContent;
            }

            setFolderContentLabel(e.Content);
        }

        private OzGPC AddFileProperties()
        {
            var fi = _fm as OzFM_File;
            if (fi == null)
                return null;

            var table = CreateTable();

            var ext = fi.Extension;
            // If the file has no extension, both the type row and its separator are left out.
            if (!string.IsNullOrEmpty(ext))
            {
                // For example, ".txt" becomes "TXT file (.txt)".
                var type = ext.Replace(".", "").ToUpperInvariant() + " file (" + ext + ")";
                AddPropertiesRow(table, "Type of file:", type);
                AddRowSeparator(table);
            }

            // The location row shows the directory part of the absolute path, and only when the
            // file has a parent directory.
            if (fi.ParentDir != null)
                AddPropertiesRow(table, "Location:", Path.GetDirectoryName(fi.AbsolutePath));
            // The readable size is followed by the exact byte count in parentheses.
            var size = CyneTraStrings.ReadableFileSize(fi.TotalSizeInBytes) + " (" + fi.TotalSizeInBytes + " bytes)";
            AddPropertiesRow(table, "Size:", size);
            AddRowSeparator(table);

            AddPropertiesRow(table, "Created:", fi.CreateDate.ToString());
            AddPropertiesRow(table, "Modified:", fi.LastModified.ToString());
            AddPropertiesRow(table, "Accessed:", fi.LastAccessDate.ToString());
            return table;
        }

        private OzGPC AddDriveProperties()
        {
            var drive = _fm as OzFM_Drive;
            if (drive == null)
                return null;
            var table = CreateTable();

            var type = drive.DriveType;
            var typeStr = type.ToString();
            // Only Fixed is renamed. Other DriveType values show their enum name, such as
            // Removable or Network.
            if (type == DriveType.Fixed)
                typeStr = "Local Disk";

            AddPropertiesRow(table, "Type:", typeStr);
            AddPropertiesRow(table, "File system:", drive.DriveFormat);
            // These separators span three columns to match the three cells of the size rows.
            AddRowSeparator(table, 3);

            // Used space is total minus free. For example, 500,000 total and 200,000 free give
            // 300,000 used.
            var useSize = drive.TotalSizeInBytes - drive.FreeSpaceInBytes;
            // The swatch colours match the pie slices: #1EA0E6 is RGB 30,160,230 and #ADABAC is
            // 173,171,172.
            AddDriveSizePropRpw(table, "Used space:", useSize, "#1EA0E6");
            AddDriveSizePropRpw(table, "Free space:", drive.FreeSpaceInBytes, "#ADABAC");

            AddRowSeparator(table, 3);

            // No colour is passed for capacity, so its swatch gets a null background colour.
            AddDriveSizePropRpw(table, "Capacity:", drive.TotalSizeInBytes);

            AddDriveChart(table, drive.FreeSpaceInBytes, useSize);
            
            return table;
        }

        private void AddDriveChart(OzGPC_Table table, long freeSize, long useSize)
        {
            var data = new PieChartInfo();

            var useSpace = new PieChartData
                {Color = OzColor.FromArgb(30, 160, 230), Value = useSize};
            var freeSpace = new PieChartData
                {Color = OzColor.FromArgb(173, 171, 172), Value = freeSize};
            // Slices are added in this order: used first, then free.
            data.Add(useSpace);
            data.Add(freeSpace);

            var chart = new OzGPC_PieChart(data);
            chart.CSS.Box.Height = "60px";
            chart.CSS.Box.Width = "100px";
            chart.Data.ShowTooltips = false;
            chart.CSS.Transform.Rotate(270);
            chart.CSS.Box.Margin = "auto";
            chart.CSSUpdate();

            var row = table.AddRow();
            // The chart gets its own row spanning all three columns.
            row.AddTableData(chart, 3);
        }

        /// <summary>
        /// Builds one three-cell row: a colour swatch with the label, the exact byte count with
        /// group separators in the current culture (for example "1,234,567 bytes"), and the
        /// readable size.
        /// </summary>
        private void AddDriveSizePropRpw(OzGPC_Table table, string label, long size, string colorStr = null)
        {
            var labelList = new OzGPC_List {Orientation = OzListItemType.Horizontal, ItemDistance = "5px"};
            var cont = new OzGPC_Container();
            cont.CSS.Background.ColorStr = colorStr;
            cont.CSS.Box.Width = "15px";
            cont.CSS.Box.Height = "15px";
            cont.CSS.Box.MarginRight = "10px";
            cont.CSSUpdate();
            var labelText = new OzGPC_Label(label);
            labelText.CSS.Box.Margin = "auto 0";
            labelText.CSSUpdate();
            labelList.AddItems(cont, labelText);

            var byteSize = new OzGPC_Label($"{size:N0} bytes");
            byteSize.CSS.Text.WhiteSpace = TextWhiteSpace.Nowrap;
            // The auto left margin pushes the byte count to the right edge of its cell.
            byteSize.CSS.Box.Margin = "auto 0 auto auto";
            byteSize.CSSUpdate();
            var size2 = new OzGPC_Label(CyneTraStrings.ReadableFileSize(size));
            size2.CSS.Box.Margin = "auto 5px auto 0";
            size2.CSSUpdate();

            var row = table.AddRow();
            row.AddTableData(labelList, 1);
            OzGPC byteSizeData = row.AddTableData(byteSize, 1);
            byteSizeData.CSS.Text.TextAlign = TextAlign.Right;
            byteSizeData.CSSUpdate();
            OzGPC size2Data = row.AddTableData(size2, 1);
            size2Data.CSS.Text.TextAlign = TextAlign.Right;
            size2Data.CSSUpdate();
        }

        /// <summary>
        /// A two-cell row of plain text, used in the file, folder and drive tables.
        /// </summary>
        private void AddPropertiesRow(OzGPC_Table table, string label, string value)
        {
            var row = table.AddRow();
            row.AddTableData(label);
            row.AddTableData(value);
        }

        /// <summary>
        /// Same layout, but the value is a component. The folder table uses it for the live count
        /// label.
        /// </summary>
        private void AddPropertiesRow(OzGPC_Table table, string label, OzGPC value)
        {
            var row = table.AddRow();
            row.AddTableData(label);
            row.AddTableData(value, 1);
        }

        /// <summary>
        /// Adds two empty 5px rows spanning colspan columns, and only the first row carries the
        /// separator class. Callers pass 2 for two-cell rows and 3 around the drive size rows.
        /// </summary>
        private void AddRowSeparator(OzGPC_Table table, int colspan = 2)
        {
            var row = table.AddRow();
            row.AddTableData(new OzGPC_Null(), colspan);
            row.AddClass("FilePropertySeparator");
            row.CSS.Box.Height = "5px";
            row.CSSUpdate();

            var rowO = table.AddRow();
            rowO.AddTableData(new OzGPC_Null(), colspan);
            rowO.CSS.Box.Height = "5px";
            rowO.CSSUpdate();
        }
    }
}
