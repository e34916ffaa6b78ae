/*
 * Builds a panel with a path box, a Show button and a result label. Clicking Show reads the path
 * and opens it through OzGGUFFile.Create. It then writes either the error text or a summary of the
 * header and metadata into the label, and refreshes it.
 */
namespace Ozeki
{
    /// <summary>
    /// Shows the header of a GGUF model file: version, tensor and metadata counts,
    /// architecture and the metadata.
    /// </summary>
    public class OzGPC_GGUF_Visualizer : OzGPC_List
    {
        private readonly OzGPC_TextBox _path;
        private readonly OzGPC_Label _result;

        public OzGPC_GGUF_Visualizer()
        {
            AddPadding("10px");
            Add(new OzGPC_SectionTitle("GGUF file"));

            _path = new OzGPC_TextBox();
            _path.CSS.Box.Width = "500px";
            _path.CSSUpdate();

            var show = new OzGPC_Button("Show");
            show.Class = "OzBlueControlButton OzControlButton";
            show.JS.OnClick += Show_OnClick;

            var line = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
            line.Add(_path);
            line.Add(show);
            Add(line);

            _result = new OzGPC_Label("");
            Add(_result);
        }

        private void Show_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // When the click request carries a "Text" parameter, that value replaces the stored
            // box value before the path is read.
            if (e.RequestParameters.TryGetValue("Text", out string text))
                _path.Value = text;

            // A null value becomes empty and surrounding spaces are trimmed before Create gets the
            // path.
            string path = (_path.Value ?? "").Trim();
            if (!OzGGUFFile.Create(path, out OzGGUFFile file, out string error))
            {
                // The error is HTML-encoded because the label text is rendered as markup, as the
                // <br> tags below show.
                _result.Text = System.Net.WebUtility.HtmlEncode(error);
            }
            else
            {
                // File-derived strings are encoded first and only then are metadata newlines
                // turned into <br>, so the inserted tags are the only markup.
                _result.Text = "Version: " + file.VersionNumber + "<br>Tensors: " + file.TensorCount +
                               "<br>Metas: " + file.MDCount + "<br>Architecture: " + System.Net.WebUtility.HtmlEncode(file.Architecture) +
                               "<br><br>" + System.Net.WebUtility.HtmlEncode(file.MetaDescriptions()).Replace("\n", "<br>");
            }
            // Runs on both the success and the error path, so the label is refreshed whatever the
            // outcome.
            _result.Refresh();
        }
    }
}
