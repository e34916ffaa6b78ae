namespace Ozeki
{
    /// <summary>
    /// Chooses the kind of OzC_Application to create among the registered kinds.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the type of the application you wish to install.")]
    public class OzTypeSelector_C_Application : OzTypeSelector_Reg<OzC_Application>
    {
        public OzTypeSelector_C_Application() { }
    }
}
