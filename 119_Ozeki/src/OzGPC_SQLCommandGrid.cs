/*
 * Extends the SQL command grid with an Export action that writes the manager's commands to a text
 * file and offers the file as a download link. A click shows a loading icon and hands Export to
 * OzFeatureBackground.Instance.Run. Export writes the file, then swaps the icon for a new
 * hyperlink registered with that file. The loadingImage field doubles as the busy flag, and hyper
 * holds the current link so it can be removed before a new one is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
  public class OzGPC_SQLCommandGrid : OzGPC_Grid<OzSQLCommand>
  {
    private OzGPC_Button exportBt;
    private OzGPC_List horizontal;
    private OzGPC_Image loadingImage;
    private OzGPC_Hyperlink hyper;

    public OzGPC_SQLCommandGrid(OzItemManager<OzSQLCommand> manager, OzEntityDescription description = null)
      : base(manager, description, null, true)
    {
      this.exportBt = new OzGPC_Button("Export");
      this.exportBt.JS.OnClick += new EventHandler<OzAjaxUpdateArgs>(this.JS_OnClick);

      this.horizontal = new OzGPC_List()
      {
          Orientation = OzListItemType.Horizontal
      };
      this.horizontal.CSS.Box.AlignItems = new BoxAlignItems?(BoxAlignItems.Baseline);
      this.horizontal.CSSUpdate();

      this.horizontal.Add<OzGPC_Button>(this.exportBt);

      this.ActionsButtons.Add(this.horizontal);
    }

    private void JS_OnClick(object sender, OzAjaxUpdateArgs e)
    {
      // A non-null loadingImage means an export is still running. A second click then starts
      // nothing and only clears the previous download link, if there is one.
      if (this.loadingImage != null)
      {
        if (this.hyper != null)
        {
          this.horizontal.Remove(this.hyper, true);
          this.hyper.Dispose();
          this.hyper = null;
        }
      }
      else
      {
        this.loadingImage = new OzGPC_Image("loading.svg");
        this.loadingImage.Class = "Icon16x16";

        this.horizontal.Add<OzGPC_Image>(this.loadingImage);

        this.horizontal.Refresh();

        OzFeatureBackground.Instance.Run("OzGPC_SQLCommandGrid/JS_Onclick", OzJobClass.CPU_Sync, new Action(this.Export));
      }
    }

    private void Export()
    {
      // With no commands, no file is written. The loading icon is taken down and any earlier link
      // is left in place.
      if (this.ItemManager.Count == 0)
      {
        if (this.loadingImage != null)
        {
          this.horizontal.Remove(this.loadingImage, true);
          this.loadingImage.Dispose();
          this.loadingImage = null;
          this.horizontal.Refresh();
        }
        return;
      }

      string commandDir = Path.Combine(ZenbeNex.DataDir, "Command");
      ZenbeNex.CreateDirIfNe(commandDir);
      // The name is four random characters, an underscore and the current date in dd_MM_yyyy form,
      // placed in the Command folder under the data directory.
      string fileName = CyneTraStrings.RandomString(4) + "_" + OzDateTime.Now.ToString("dd_MM_yyyy") + ".txt";
      string path = Path.Combine(commandDir, fileName);

      FileStream fileStream = null;
      try
      {
        // CreateNew throws if a file with this name already exists. That error, and any write
        // error, is caught and discarded.
        fileStream = new FileStream(path, FileMode.CreateNew, FileAccess.Write);
        using (StreamWriter text = new StreamWriter(fileStream))
        {
          try
          {
            foreach (OzSQLCommand ozSqlCommand in this.ItemManager.Select().Query())
            {
              // Each command's SQL is followed by an empty line, so commands stay apart in the
              // file.
              text.WriteLine(ozSqlCommand.SQL);
              text.WriteLine();
            }
            text.Flush();
            text.Close();
          }
          catch
          {
          }
        }
      }
      catch
      {
      }
      finally
      {
        if (fileStream != null)
        {
          fileStream.Dispose();
          fileStream = null;
        }
      }
      if (this.loadingImage != null)
      {
        this.horizontal.Remove(this.loadingImage, true);
        this.loadingImage.Dispose();
        this.loadingImage = null;
      }
      if (this.hyper != null)
      {
        this.horizontal.Remove(this.hyper, true);
        this.hyper.Dispose();
        this.hyper = null;
      }
      // The link's href is registered together with the file path and this grid.
      this.hyper = new OzGPC_Hyperlink("/Command/" + fileName, "Download here");
      OzHttpRequestFilterStaticContent.RegisterContent(this.hyper.Href, path, this);
      this.hyper.Download = true;

      this.horizontal.Add<OzGPC_Hyperlink>(this.hyper);

      this.horizontal.Refresh();
    }

    public override void Dispose()
    {
      if (this.IsDisposed)
        return;
      // IsDisposed is checked again inside the lock, so two concurrent Dispose calls cannot both
      // release the button.
      lock (this.SYNC)
      {
        if (this.IsDisposed)
          return;
        if (this.exportBt != null)
        {
          if (this.exportBt.JS != null)
            this.exportBt.JS.OnClick -= new EventHandler<OzAjaxUpdateArgs>(this.JS_OnClick);
          this.exportBt.Dispose();
          this.exportBt = null;
        }
        base.Dispose();
      }
    }
  }
}
