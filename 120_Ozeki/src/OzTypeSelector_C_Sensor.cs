namespace Ozeki
{
    /// <summary>
    /// Chooses the kind of OzC_Sensor to create among the registered kinds.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the type of the sensor you wish to create.")]
    public class OzTypeSelector_C_Sensor : OzTypeSelector_Reg<OzC_Sensor>
    {
        public OzTypeSelector_C_Sensor() { }
    }
}
