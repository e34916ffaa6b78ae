/*
 * A form input for one audio file in the data directory, shown as an audio player above a
 * read-only file name box. Setting AbsolutePath does all the work: it deletes the previously held
 * file, works out the path relative to the data directory, points the player at that path and
 * shows the file name. The path constructor and SetValue both go through that setter. Dispose
 * releases the two child controls once, under a lock.
 */
using System;
using System.IO;
using Ozeki.Data;

namespace Ozeki
{
public class OzGPC_AudioFileInput : OzGPC_List, IInput<string>
{
    private string _absolutePath;

    public OzGPC_Audio Player
    { get; private set; }

    public OzGPC_TextBox FileNameBox
    {get;private set; }
    public virtual string AbsolutePath
    {
        get { return _absolutePath; }
        // Setting a new path deletes the previous file first, so each control owns at most one
        // file on disk; assigning the same path again, or null or empty, deletes nothing.
        set
        {
            if (!String.IsNullOrEmpty(_absolutePath) && !String.IsNullOrEmpty(value)
                && value != _absolutePath)
            {
                try { ZenbeNex.DeleteFile(_absolutePath); }
                catch (Exception ex)
                {
                    OzLogger.Log(ZenbeNex.LogSourceFileManager, LogLevel.Warning,
                        "Could not delete old file " + _absolutePath + "." + ex.Message);
                }
            }

            _absolutePath = value;
            if (String.IsNullOrEmpty(_absolutePath)) return;

            // The trailing separator makes the base a directory URI. For example, with DataDir
            // C:\data and a file C:\data\audio\my clip.wav, the relative URI is
            // audio/my%20clip.wav, which unescapes to audio/my clip.wav, so the player gets
            // /audio/my clip.wav. The path must be absolute, otherwise the Uri constructor throws.
            Uri audioFilePathUri = new Uri(ZenbeNex.DataDir + Path.DirectorySeparatorChar);

            Uri audioUploadPathUri = new Uri(_absolutePath);

            RelativePath = Uri.UnescapeDataString(
                audioFilePathUri.MakeRelativeUri(audioUploadPathUri).ToString());

            Player.Path = "/" + RelativePath;
            Player.Refresh();

            FileNameBox.Value = Path.GetFileName(_absolutePath);
            FileNameBox.Refresh();


        }
    }

    public string RelativePath { get; set; }

    public string Name
    {
        get { return FileNameBox.Name; }
        set { FileNameBox.Name = value; }
    }

    public string Value { get; set; }


    public event EventHandler<OzAjaxUpdateArgs_WithItemT<string>>
        OnInputValueChanged;

    public OzGPC_AudioFileInput(string absolutePath)
        : this()
    {
        AbsolutePath = absolutePath;
    }

    public OzGPC_AudioFileInput()
    {
        Orientation = OzListItemType.Vertical;
        ItemDistance = "5px";
        FileNameBox = new OzGPC_TextBox();
        // Disabled so that it only displays the file name.
        FileNameBox.Enabled = false;
        Player = new OzGPC_Audio("");
        Player.CSS.Box.MaxWidth = "100%";
        Player.CSS.Box.Width = "300px";
        Player.CSSUpdate();

        Add(Player);
        Add(FileNameBox, "100%", "auto");
    }

    public virtual void SetValue(object value)
    {
        // A value that is not a string becomes null through the as cast, and the setter then
        // clears the path without deleting the old file.
        if (value != null)
            AbsolutePath = value as string;
    }

    /// <summary>
    /// Always succeeds. A non-empty submitted value yields the current AbsolutePath rather than the
    /// submitted text, and a null or empty one is passed through unchanged.
    /// </summary>
    public virtual bool TryParse(Ozeki.OzHttpRequestParams request, object sender, string from, out object to)
    {
        if(!string.IsNullOrEmpty(from))
        {
            to = AbsolutePath;
            return true;
        }
        to = from;
        return true;
    }

    public override void Dispose()
    {
        if (IsDisposed)
            return;

        // The second IsDisposed check inside the lock makes concurrent callers dispose the
        // children only once.
        lock (SYNC)
        {
            if (IsDisposed)
                return;

            if (Player != null)
            {
                Player.Dispose();
                Player = null;
            }

            if (FileNameBox != null)
            {
                FileNameBox.Dispose();
                FileNameBox = null;
            }

            base.Dispose();
        }
    }

}
}
