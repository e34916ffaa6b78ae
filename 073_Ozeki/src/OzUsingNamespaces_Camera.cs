// Namespaces the camera connection and the Camera Recorder name in their using lines but that hold no type here.
namespace Ozeki.OS { }
namespace OzekiEngineInterfaces { }
namespace Ozeki.Config { }
namespace Ozeki.CommunicationQualityTesting.Host { }
namespace Ozeki.CommunicationQualityTesting.Client { }
namespace System.Windows.Forms { }
namespace System.Web.SessionState { }
