/*
 * Holds a named string value with an optional scope; ToString renders only name and value, so
 * "Model" and "X" print as "Model - X".
 */
namespace Ozeki.Camera
{
    public class CustomInfo : ICustomInfo
    {
        public string Name { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Settable only inside this assembly, and neither constructor sets it, so it starts false.
        /// </summary>
        internal bool IsFixed { get; set; }
        public string Scope { get; set; }

        public CustomInfo() { }

        public CustomInfo(string name, string value, string scope = "")
        {
            this.Name = name;
            this.Value = value;
            this.Scope = scope;
        }

        public override string ToString()
        {
            return string.Format("{0} - {1}", Name, Value);
        }
    }
}
