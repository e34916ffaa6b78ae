/*
 * Holds the loaded model state. PerformStartSafe fills these fields and PerformStop clears them; a
 * null executor means the model is not loaded.
 */
using System.Text.Json;
using LLama;
using LLama.Common;
using LLama.Sampling;

namespace Ozeki
{
    public partial class OzAIModel_GGUF : OzAIModel
    {
        public const string Icon = "OzIcon_social_media/014-compass.svg";

        private StatelessExecutorOzeki executor;

        private LLamaWeights model;

        private string executorLoadError;

        private OzGGUFFile GGUFFile;
    }
}
