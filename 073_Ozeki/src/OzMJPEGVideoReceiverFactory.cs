/*
 * Holds one process-wide factory for receivers that forward video to web pages; Instance stays
 * null until a subclass calls SetInstance.
 */
using Ozeki.Media;

namespace Ozeki;

public abstract class OzMJPEGVideoReceiverFactory {
    protected OzMJPEGVideoReceiverFactory() {}
    public abstract OzMJPEGVideoReceiver_ForwardToWebpage CreateVideoReceiver();

    public static OzMJPEGVideoReceiverFactory Instance { get; private set; }

    protected static void SetInstance(OzMJPEGVideoReceiverFactory instance) {
        Instance = instance;
    }
}
