namespace Ozeki
{
    /// <summary>GPC type selector device serial.</summary>
    [OzA_NiceTypeName("Serial sensors and controllers")]
    [OzA_FormHeader(DescriptionLabel = "Please select the device you wish to install.")]
    public class OzGPC_TypeSelector_DeviceSerial : OzTypeSelector_Reg<OzC_DeviceSerial>
    {
        /// <summary>Register the child types.</summary>
        protected override void RegisterChildTypes()
        {
            base.RegisterChildTypes();
        }
    }
}
