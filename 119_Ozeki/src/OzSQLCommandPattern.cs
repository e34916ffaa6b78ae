/*
 * A serializable managed item that holds one regular expression. As its description states,
 * queries matching such a pattern are stored while the connection is unavailable;
 * OzSQLCommandPatternManager does the matching.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract]
    [OzA_NiceTypeName("SQL command pattern", ShortName = "Pattern")]
    [OzA_Description("If the connection is not available, the queries will be store if the query match with these pattern. Use regular expressions.")]
    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullForm, ButtonType = OzButtonSet.OkCancel, DescriptionLabel = "Please set your expression to filter the queries.")]
    public class OzSQLCommandPattern : OzManagedItem
    {
        [DataMember]
        [OzA_Form("Pattern", Description = "Regular expression.", InitParameters = new object[] {"Patter", "", "oz+"})]
        [OzA_List("Pattern")]
        public string Pattern
        {
            get;
            set;
        }

        public OzSQLCommandPattern()
            : base()
        { }

        /// <summary>
        /// Chaining to this() runs the base initialization before the pattern is stored.
        /// </summary>
        public OzSQLCommandPattern(string pattern)
            : this()
        {
            Pattern = pattern;
        }
    }
}
