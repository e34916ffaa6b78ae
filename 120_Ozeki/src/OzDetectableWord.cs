/*
 * Defines the serializable base for words that speech-to-text can detect, plus a concrete
 * single-word kind. When the type is first used, the base class collects all types derived from it
 * so that the DataContract serializer can resolve subclasses through GetKnownTypes.
 * ToIndependentWords turns an entry into the plain words it stands for: null in the base, and a
 * one-item list holding the Name for a simple word.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Icon("OzContactDetail_Description.svg")]
    [OzA_NiceTypeName("Detectable word")]
    [DataContract(Name = nameof(OzDetectableWord), Namespace = "Ozeki")]
    [KnownType("GetKnownTypes")]
    public class OzDetectableWord : OzManagedItemWithName
    {
        /// <summary>
        /// Filled once by the static constructor. GetKnownTypes returns it, so serializing a
        /// subclass that is not in this array fails.
        /// </summary>
        private static Type[] _knownTypes;

        static OzDetectableWord()
        {
            loadKnownTypes();
        }

        private static void loadKnownTypes()
        {
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzDetectableWord), false);
        }

        /// <summary>
        /// The KnownType attribute names this method by string and it is found by reflection, so
        /// its name must stay exactly "GetKnownTypes".
        /// </summary>
        [OzA_DoNotObfuscate]
        static Type[] GetKnownTypes()
        {
            return _knownTypes;
        }

        [OzA_List("Name")]
        [OzA_SQLColumn("name")]
        [OzA_NiceTypeName("Name")]
        [OzA_Fork(OzA_Fork.ForkMode.CopySerialized)]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [DataMember]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// The base returns null rather than an empty list, so callers that work with a plain
        /// OzDetectableWord must check for null.
        /// </summary>
        public virtual List<string> ToIndependentWords()
        {
            return null;
        }

    }

    [OzA_Icon("OzContactDetail_Description.svg")]
    [OzA_NiceTypeName("Simple word")]
    [OzA_Description("A simple word the speech-to-text can detect.")]
    [OzA_FormHeader(DescriptionLabel = "Specify a simple word.")]
    [DataContract(Name = nameof(OzSimpleWord), Namespace = "Ozeki")]
    public class OzSimpleWord : OzDetectableWord
    {

        [OzA_Form("Word", Label = "Word", Type = typeof(OzGPC_TextBox), GroupBox = "Identification", TabPage = "General", Description = "Please set the word you wish to add.")]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Each call builds a new list whose only item is the current Name.
        /// </summary>
        public override List<string> ToIndependentWords()
        {
            return new List<string>() { Name };
        }

    }
}
