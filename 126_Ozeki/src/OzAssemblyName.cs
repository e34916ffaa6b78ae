/*
 * Describes one referenced .NET assembly, kept by its file name, that is serialized as a data
 * contract and edited through the framework's generated add form and list. OzAssemblyManager holds
 * these items, and Page_Libraries reads their names back.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Library", Plural = "Libaries")]
    [OzA_Icon("drink-cocktail.svg")]
    [DataContract(Name = "OzAssemblyName", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionTitle = "Add new library", DescriptionLabel = "A library contains .Net code you can use in your project")]
    public class OzAssemblyName : OzManagedItem
    {
        /// <summary>
        /// The not-empty validator rejects a blank name in the form, but the constructor that takes
        /// a string does not check its argument.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Referenced assembly", GroupBox = "Library name",
            Popup = "Provide the name of the .dll file you wish to use. <BR> e.g. system.xml.dll", 
            LabelPosition = OzA.LabelPosition.Before, Description = "Please provide the name of the .Net assembly you wish to include in your project")]
        [OzA_List("Referenced assembly")]
        public string ReferencedAssembly { get; set; }

        public OzAssemblyName()
        {

        }
        public OzAssemblyName(string referencedAssembly)
        {
            ReferencedAssembly = referencedAssembly;
        }

        /// <summary>
        /// Returns the bare assembly name, so any list or text that shows an item shows only its
        /// file name, and null when the name is unset.
        /// </summary>
        public override string ToString()
        {
            return ReferencedAssembly;
        }
    }
}
