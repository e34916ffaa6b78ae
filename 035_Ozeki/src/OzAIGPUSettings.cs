namespace Ozeki;

// Summary:
//     Represents AI GPU settings.
public class OzAIGPUSettings
{
    // Summary:
    //     Initializes a new instance of the OzAIGPUSettings class.
    public OzAIGPUSettings()
    {
    }
}
