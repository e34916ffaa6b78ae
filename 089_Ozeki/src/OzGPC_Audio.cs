/*
 * Produces an HTML5 audio player: OzGPC_Audio turns typed settings into the strings its
 * OzGPC_Audio_Model stores, and the model writes them into an audio element inside a div. Type,
 * loop, autoplay and preload are stored as literal attribute text, and the getters translate them
 * back. A hidden input whose ID ends in _songs carries a comma-joined path list, which the audio's
 * onended handler passes to CallAudioEnded.
 */
using System;
using System.Collections.Generic;

namespace Ozeki;

[OzA_Model(typeof(OzGPC_Audio_Model), "Audio")]
public class OzGPC_Audio : OzGPC, IDisposable
{
    public OzGPC_Audio_Model? Model => base.Model as OzGPC_Audio_Model;

    protected override List<OzHtmlHead> HeadElements()
    {
        return new List<OzHtmlHead>()
        {
            new OzHtmlHead_Script("Audio.js")
        };
    }

    public OzGPC_Audio(string path = "")
    {
        // Set before Path so a recognised extension in path can override this MP3 default; the
        // reverse order would undo the detection.
        this.AudioType = Ozeki.AudioType.MP3;

        this.Path = path;
        this.Loop = false;
        this.Autoplay = false;
    }

    public string Path
    {
        get
        {
            return this.Model!.Path;
        }

        set
        {
            // An empty path leaves AudioType unchanged; otherwise the extension picks it, e.g.
            // song.ogg gives .ogg, then OGG, then audio/ogg in the model.
            if (string.IsNullOrEmpty(value) == false)
            {
                string ext = System.IO.Path.GetExtension(value);
                AudioType type = this.GetAudioType(ext);
                this.AudioType = type;
            }

            // The getter returns this encoded form, not the string that was assigned.
            this.Model!.Path = OzHttpUtility.HtmlEncode(value);
        }
    }

    /// <summary>
    /// Accepts both the MIME strings kept in the model and file extensions; matching is on exact
    /// strings and anything unlisted counts as MP3.
    /// </summary>
    private AudioType GetAudioType(string type)
    {
        switch (type)
        {
            case "audio/mpeg":
            case ".mp3":
                return Ozeki.AudioType.MP3;

            case "audio/wav":
            case ".wav":
                return Ozeki.AudioType.WAV;

            case "audio/ogg":
            case ".ogg":
                return Ozeki.AudioType.OGG;

            default:
                return Ozeki.AudioType.MP3;
        }
    }

    public AudioType AudioType
    {
        get
        {
            return GetAudioType(this.Model!.AudioType);
        }

        set
        {
            switch (value)
            {
                case Ozeki.AudioType.MP3:
                    this.Model!.AudioType = "audio/mpeg";
                    break;

                case Ozeki.AudioType.OGG:
                    this.Model!.AudioType = "audio/ogg";
                    break;

                case Ozeki.AudioType.WAV:
                    this.Model!.AudioType = "audio/wav";
                    break;

                default:
                    // An enum value outside the three cases leaves the stored type unchanged.
                    return;
            }
        }
    }

    public bool Loop
    {
        get
        {
            // Any non-empty stored value counts as true; the setter stores either the attribute
            // word or an empty string, as Autoplay does.
            if (string.IsNullOrEmpty(this.Model!.Loop) == true)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        set
        {
            if (value == true)
            {
                this.Model!.Loop = "loop";
            }
            else
            {
                this.Model!.Loop = string.Empty;
            }
        }
    }

    public bool Autoplay
    {
        get
        {
            if (string.IsNullOrEmpty(this.Model!.Autoplay) == true)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        set
        {
            if (value == true)
            {
                this.Model!.Autoplay = "autoplay";
            }
            else
            {
                this.Model!.Autoplay = string.Empty;
            }
        }
    }

    public PreloadTypes Preload
    {
        get
        {
            // The constructor never sets Preload, so until assigned the getter falls to None while
            // GetHTML writes the stored value as is.
            switch (this.Model!.Preload)
            {
                case "auto":
                    return PreloadTypes.Auto;

                case "metadata":
                    return PreloadTypes.Metadata;

                case "none":
                    return PreloadTypes.None;

                default:
                    return PreloadTypes.None;
            }
        }

        set
        {
            switch (value)
            {
                case PreloadTypes.None:
                    this.Model!.Preload = "none";
                    break;

                case PreloadTypes.Metadata:
                    this.Model!.Preload = "metadata";
                    break;

                case PreloadTypes.Auto:
                    this.Model!.Preload = "auto";
                    break;

                default:
                    return;
            }
        }
    }

    public string[] MultiplePath
    {
        get
        {
            return (this.Model!.MultiplePath ?? string.Empty).Split(',');
        }

        set
        {
            // Each encoded path is followed by a comma, so a trailing one remains: a and b are
            // stored as a,b, and read back as a, b and an empty string.
            System.Text.StringBuilder str = new System.Text.StringBuilder();

            foreach (string path in value)
            { str.Append(OzHttpUtility.HtmlEncode(path)).Append(','); }

            this.Model!.MultiplePath = str.ToString();
        }
    }
}

public class OzGPC_Audio_Model : OzGPC_Model
{
    public string Path { get; set; }
    public string Loop { get; set; }
    public string Autoplay { get; set; }
    public string Preload { get; set; }
    public string MultiplePath { get; set; }
    public string AudioType { get; set; }

    public override string GetHTML(OzHttpRequestParams? req = null)
    {
        System.Text.StringBuilder str = new System.Text.StringBuilder();

        str.Append("<div id=\"").Append(this.ID).Append("\"");

        Append(str, this.Class);
        Append(str, this.Enabled);
        Append(str, this.Visibility);

        Append(str, this.CSS);
        Append(str, this.JS);

        str.Append(">");
        str.Append("<audio id=\"").Append(this.ID).Append("_audio\" controls");

        Append(str, this.Autoplay);
        Append(str, this.Loop);

        // The preload attribute is written even when the stored value is empty.
        str.Append(" preload=\"").Append(this.Preload).Append("\"");

        str.Append(" onended=\"CallAudioEnded(this, '").Append(this.ID).Append("_songs');\" style=\"width: 100%\">");

        // type carries the MIME string from the model, not the enum name.
        str.Append("<source src=\"").Append(this.Path).Append("\" type=\"")
            .Append(this.AudioType).Append("\" />");
        str.Append("Your browser does not support the audio element");
        str.Append("</audio>");

        str.Append("<input type=\"hidden\" value=\"").Append(this.MultiplePath)
            .Append("\" id=\"")
            .Append(this.ID).Append("_songs\" />");

        str.Append("</div>");

        return str.ToString();
    }
}
