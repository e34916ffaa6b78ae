namespace Ozeki
{
    /// <summary>
    /// Chooses the type of a new content item among the registered content types.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the type of the content.")]
    public class OzTypeSelector_Content : OzTypeSelector_Reg<OzContent>
    {
        public OzTypeSelector_Content() { }
    }
}
