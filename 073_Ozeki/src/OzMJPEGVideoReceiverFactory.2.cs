/*
 * Abstract factory for web-forwarding MJPEG receivers; a subclass installs itself through
 * SetInstance, and Instance stays null until one does.
 */
using Ozeki.Camera;
using Ozeki.Media;

namespace Ozeki
{
    public abstract class OzMJPEGVideoReceiverFactory
    {
        public abstract OzMJPEGVideoReceiver_ForwardToWebpage CreateVideoReceiver();

        public static OzMJPEGVideoReceiverFactory Instance { get; private set; }

        protected static void SetInstance(OzMJPEGVideoReceiverFactory instance)
        {
            Instance = instance;
        }
    }
}
