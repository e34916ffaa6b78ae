using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Model file path editor: the path can be typed, or picked from the model files found in the
    /// model folder (C:\AIModels, and the folder of the file already set). Options that
    /// isPreferredOption accepts are listed first.
    /// </summary>
    public class OzGPC_ComboAIModels : OzGPC_ComboBoxEditable, IOzInputCollection
    {
        public const string DefaultModelFolder = @"C:\AIModels";

        private static readonly string[] _modelExtensions = new[] { ".gguf", ".bin", ".safetensors" };

        public OzGPC_ComboAIModels() : base()
        {
            fillOptions(null);
        }

        /// <summary>
        /// Whether a file name is the kind of model this field asks for (GGUF files by default).
        /// </summary>
        public virtual bool isPreferredOption(string optionName)
        {
            return optionName.EndsWith(".gguf", StringComparison.OrdinalIgnoreCase);
        }

        public override void SetValue(object value)
        {
            fillOptions(value as string);
            base.SetValue(value);
        }

        /// <summary>
        /// A path typed into the box (not picked from the list) is kept as the box's text, which
        /// the form reads as the value.
        /// </summary>
        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            if (request.RequestParamList.TryGetValue("ca", out string ca) && ca == "OnBlur" &&
                request.RequestParamList.TryGetValue("selectedValue", out string text))
                InputBox.Value = text;
            base.OnClientActionReceived(request);
        }

        public void SetValue(object item, OzPropertyTreeItem ex)
        {
            SetValue(item);
        }

        /// <summary>
        /// The model path is the text in the box, whether typed or picked.
        /// </summary>
        public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
        {
            to = TextInEditor;
            return true;
        }

        public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
        {
        }

        private void fillOptions(string current)
        {
            var files = new List<string>();
            foreach (string dir in modelFolders(current))
            {
                try
                {
                    files.AddRange(Directory.GetFiles(dir).Where(f => _modelExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())));
                }
                catch
                {
                }
            }

            var ordered = files.Distinct()
                .OrderBy(f => isPreferredOption(Path.GetFileName(f)) ? 0 : 1)
                .ThenBy(f => f)
                .ToList();

            foreach (var file in ordered)
            {
                if (Options == null || !Options.Any(o => o.Value == file))
                    AddOption(file);
            }
        }

        private static IEnumerable<string> modelFolders(string current)
        {
            if (Directory.Exists(DefaultModelFolder))
                yield return DefaultModelFolder;

            if (string.IsNullOrEmpty(current))
                yield break;

            string dir = null;
            try
            {
                dir = Path.GetDirectoryName(current);
            }
            catch
            {
            }
            if (!string.IsNullOrEmpty(dir) && dir != DefaultModelFolder && Directory.Exists(dir))
                yield return dir;
        }
    }
}
