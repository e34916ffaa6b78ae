/*
 * Defines a detectable word made of a list of strings, plus preset sets for colors, directions and
 * numbers. The base constructor creates an empty WordSet and then calls the virtual
 * CreateDefaultSet, which each preset overrides to add its fixed words. ToIndependentWords hands
 * out that list directly.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Icon("OzContactDetail_Description.svg")]
    [OzA_NiceTypeName("Word set")]
    [OzA_Description("A collection of words for recognizing.")]
    [OzA_FormHeader(DescriptionLabel = "Please specify a name for your word set.")]
    [DataContract(Name = nameof(OzWordSet), Namespace = "Ozeki")]
    public class OzWordSet : OzDetectableWord
    {
        [OzA_Form("Name", Label = "Name", Type = typeof(OzGPC_TextBox), GroupBox = "Identification", TabPage = "General", Description = "Please specify a unique name")]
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
        /// Serialized as a data member. When DataContractSerializer reads it back, constructors do
        /// not run, so the stored list is used and the defaults are not added a second time.
        /// </summary>
        [DataMember]
        public List<string> WordSet { get; set; }

        public OzWordSet()
        {
            WordSet = new List<string>();
            // This virtual call runs each subclass override before that subclass's constructor
            // body, so overrides may rely only on WordSet, which is set just above.
            CreateDefaultSet();
        }

        protected virtual void CreateDefaultSet()
        {

        }

        public override List<string> ToIndependentWords()
        {
            // Returns the live list, not a copy, so changes made by the caller change the set
            // itself.
            return WordSet;
        }

    }
    [OzA_NiceTypeName("Colors word set", ShortName = "Colors")]
    [OzA_Description("A collection of color names.")]
    [DataContract(Name = nameof(OzWordSet_Colors), Namespace = "Ozeki")]
    public class OzWordSet_Colors : OzWordSet
    {
        protected override void CreateDefaultSet()
        {
            // Walks every value of OzKnownColor and adds a color's name only when it is a named
            // color and not a system color.
            var values = Enum.GetValues(typeof(OzKnownColor));
            foreach (OzKnownColor knownColor in values)
            {
                OzColor col = OzColor.FromKnownColor(knownColor);
                if (col.IsSystemColor || !col.IsNamedColor)
                    continue;
                WordSet.Add(col.Name);
            }
        }
    }
    [OzA_NiceTypeName("Directions word set", ShortName = "Directions")]
    [OzA_Description("A collection of directions.")]
    [DataContract(Name = nameof(OzWordSet_Directions), Namespace = "Ozeki")]
    public class OzWordSet_Directions : OzWordSet
    {
        protected override void CreateDefaultSet()
        {
            string[] values = new string[] {
                "Forward",
                "Backward",
                "Left",
                "Right",
                "Up",
                "Down",
                "North",
                "South",
                "West",
                "East",
            };
            // Adds ten fixed direction words: four relative, two vertical and four compass points.
            WordSet.AddRange(values);
        }
    }

    [OzA_NiceTypeName("Numbers", ShortName = "Numbers")]
    [OzA_Description("A collection of numbers.")]
    [DataContract(Name = nameof(OzWordSet_Numbers), Namespace = "Ozeki")]
    public class OzWordSet_Numbers : OzWordSet
    {
        protected override void CreateDefaultSet()
        {
            // Lists the words for zero through twenty, the tens up to ninety, and scale words up
            // to quintillion. Compound numbers such as "twenty one" are not entries of their own.
            string[] values = new string[] {
                "zero",
                "one",
                "two",
                "three",
                "four",
                "five",
                "six",
                "seven",
                "eight",
                "nine",
                "ten",
                "eleven",
                "twelve",
                "thirteen",
                "fourteen",
                "fifteen",
                "sixteen",
                "seventeen",
                "eighteen",
                "nineteen",
                "twenty",
                "thirty",
                "forty",
                "fifty",
                "sixty",
                "seventy",
                "eighty",
                "ninety",
                "hundred",
                "thousand",
                "million",
                "billion",
                "trillion",
                "quadrillion",
                "quintillion"
            };
            WordSet.AddRange(values);
        }
    }
}
