using System.Globalization;

namespace Ozeki
{
    /// <summary>
    /// The "transform" rule of the shared builder, as free text or built from a rotation.
    /// </summary>
    public class TransformProperties : CSSProperties<TransformPropertiesEnum>
    {
        public TransformProperties(CSSGenerator css) : base(css) { }

        /// <summary>
        /// The whole rule text, for example "rotate(90deg)" or "scale(0.75)".
        /// </summary>
        public string Transform
        {
            set { CSS.Add("transform", value); }
            get { return CSS.GetProperty("transform"); }
        }

        /// <summary>
        /// Sets the rule to a clockwise rotation by the given degrees, replacing any earlier transform.
        /// </summary>
        public void Rotate(double degrees)
        {
            Transform = "rotate(" + degrees.ToString(CultureInfo.InvariantCulture) + "deg)";
        }

        public override void RemoveCSS(TransformPropertiesEnum propertyName)
        {
            CSS.Remove(OzA_NiceTypeName.Get(propertyName));
        }
    }
}
