/*
 * Abstract base for display attributes, carrying a name, an optional type, an order, a CSS style
 * string and optional init parameters; both constructors reset these through init.
 */
using System;
using System.Text;

namespace Ozeki
{
    [Serializable]
    [AttributeUsage(AttributeTargets.All, Inherited = true)]
    public abstract class OzA_AttributeDisplay : Attribute
    {
        public string           Name{get;set;}

        public virtual Type     Type {get;set;}
        public int           Order   {get;set;}
        public string           CSSStyle{get;set;}

        public object[]         InitParameters{get;set;}

        public OzA_AttributeDisplay(string name)
        {
            Name = name;
            init();
        }

        public OzA_AttributeDisplay()
        {
            init();
        }

        /// <summary>
        /// Runs in both constructors, so CSSStyle starts as an empty string rather than null; Name
        /// is not touched, so the parameterless constructor leaves it null.
        /// </summary>
        private void init()
        {
            Type = null;
            InitParameters = null;
            Order = 0;
            CSSStyle = string.Empty;
        }

        /// <summary>
        /// A null Name or Type appends nothing, giving e.g. "Name: x Type: " when Type is null.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Name: ").Append(Name).Append(" Type: ").Append(Type);
            return sb.ToString();
        }
    }
}
