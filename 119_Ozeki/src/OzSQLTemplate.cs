/*
 * One named SQL query saved for use in the SQL console. Name and Query are serialized, edited on
 * the form and shown in the list, with Name marked for ordering. Created is also serialized and is
 * stamped by the constructor with the local clock.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Represents an SQL template.
    /// </summary>
    [DataContract(Name = "OzSQLTemplate", Namespace = "Ozeki")]
    [OzA_NiceTypeName("SQL Template")]
    [OzA_FormHeader(DescriptionLabel = "Please edit the SQL tempate. This template will be availble in the SQL console.")]
    [OzA_Icon("OzIcon_tech_support/019-question-3.svg")]
    public class OzSQLTemplate : OzManagedItem
    {
        #region Properties

        [DataMember]
        [OzA_List("Name")]
        [OzA_Order]
        [OzA_Form("nAME", Label = "Name", Description = "Specify a unique name, that will make it easier to remember this query.", TabPage = "General", GroupBox = "SQL", Type = typeof(OzGPC_TextBox), Popup = "This field will be used to display your query in the list")]
        public string Name { get; set; }

        [DataMember]
        [OzA_List("Query")]
        [OzA_Form("Query", Label = "", Description = "SQL query", TabPage = "General", GroupBox = "SQL", Type = typeof(OzGPC_CodeEditor), InitParameters = new object[] { SolvaVexSyntax.SQL }, CSSStyle = "height:70px; width:450px;", LabelPosition = OzA.LabelPosition.Above)]
        public string Query { get; set; }

        [DataMember]
        public DateTime Created { get; set; }

        #endregion //Properties

        #region Constructors

        public OzSQLTemplate()
        {
            // DateTime.Now gives local time with Kind set to Local.
            Created = DateTime.Now;
        }

        /// <summary>
        /// Only Query is set here, and Name stays null until it is edited.
        /// </summary>
        public OzSQLTemplate(string query)
            : this()
        {
            Query = query;
        }

        #endregion //Constructors
    }
} // Ozeki
