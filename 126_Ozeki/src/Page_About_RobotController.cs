/*
 * About page for the Robot Controller. The constructor registers one product description with its
 * name, description text, company and logo. The loading and per-request update hooks are
 * overridden with empty bodies, so nothing runs in those steps.
 */
namespace Ozeki
{
    public class Page_About_RobotController : Page_About
    {
        private const string _aboutrobotcontrollerstring = "The Ozeki Robot Controller App in Ozeki 10 makes it very easy to build robots and smart, automated systems. It allows you to communicate with your sensors and actuators using simple text messages. You can write custom logic in C#.Net to manage your system's behaviour. Sensors can be connected to your system using a data cable (USB, RS232, RS485, I2C, SPI) or over the network (Ethernet, TCP/IP). Ozeki 10 runs on desktop Windows and Linux systems and ARM based embedded/single board PC's, such as the Raspberry Pi. It can also be installed on an Android Smartphone.";
        public Page_About_RobotController()
        {
            AddProductDescription("OZEKI", "Robot Controller", "", _aboutrobotcontrollerstring,"", "", "Ozeki Ltd", "Ozeki3D.svg", null);
        }

        protected override void LoadAboutInformation()
        {
        }

        protected override void UpdateOnIndex(OzHttpRequestParams r)
        {
        }
    }
}
