namespace Ozeki
{
    /// <summary>
    /// Chooses the kind of video connection (camera) to create among the registered kinds.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the type of the camera you wish to create.")]
    public class OzTypeSelector_C_Video : OzTypeSelector_Reg<OzC_Video>
    {
        public OzTypeSelector_C_Video() { }
    }
}
