/*
 * Registers the two detectable word types a user can pick when adding an entry: a simple word and
 * a word set. Word sets get their own auto-built selector for choosing among their subclasses.
 */
namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "Please select a detectable word type to add.")]
    public class OzGPC_TypeSelector_DetectableWord : OzTypeSelector_Reg<OzDetectableWord>
    {
        protected override void RegisterChildTypes()
        {
            // The word set's selector is attached before the types are registered and before the
            // base registration runs.
            OzEntityDescription.Create(typeof(OzWordSet)).TypeSelector = typeof(OzGPC_TypeSelector_WordSet);

            OzTypeSelector_Reg<OzDetectableWord>.RegisterType(typeof(OzSimpleWord));
            OzTypeSelector_Reg<OzDetectableWord>.RegisterType(typeof(OzWordSet));

            base.RegisterChildTypes();
        }
    }
    [OzA_FormHeader(DescriptionLabel = "Please select a type of word set.")]
    public class OzGPC_TypeSelector_WordSet : OzTypeSelector_Auto<OzWordSet>
    {
    }
}
