/*
 * Serializable chart options with defaults. Scale overriding is off and the three scale numbers
 * start null. The scale and tooltips are shown, point dots and always-on tooltips are off, and the
 * scale label is an empty string.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "ChartOptions", Namespace = "Ozeki")]
    public class OzChartOptions
    {
        [DataMember(Name = "ScaleOverride")]
        public bool ScaleOverride { get; set; }

        /// <summary>
        /// Nullable, so leaving it unset serializes a null instead of a zero.
        /// </summary>
        [DataMember(Name = "ScaleSteps")]
        public double? ScaleSteps { get; set; }

        [DataMember(Name = "ScaleStepWidth")]
        public double? ScaleStepWidth { get; set; }

        [DataMember(Name = "ScaleStartValue")]
        public double? ScaleStartValue { get; set; }

        [DataMember(Name = "AlwaysShowTooltip")]
        public bool AlwaysShowTooltip { get; set; }

        [DataMember(Name = "PointDot")]
        public bool PointDot { get; set; }

        [DataMember(Name = "ShowScale")]
        public bool ShowScale { get; set; }

        [DataMember(Name = "ShowTooltips")]
        public bool ShowTooltips { get; set; }

        [DataMember(Name = "ScaleLabel")]
        public string ScaleLabel { get; set; }

        public OzChartOptions()
        {
            this.ScaleOverride = false;
            this.ScaleSteps = null;
            this.ScaleStepWidth = null;
            this.ScaleStartValue = null;
            // Set to an empty string rather than left null, so a new instance never has a null
            // label.
            this.ScaleLabel = "";
            this.AlwaysShowTooltip = false;
            this.PointDot = false;
            this.ShowScale = true;
            this.ShowTooltips = true;
        }
    }
}
