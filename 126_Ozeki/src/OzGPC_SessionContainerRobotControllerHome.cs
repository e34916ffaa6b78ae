/*
 * Builds the per-session home page of the robot controller, opening the file named in the request
 * when there is one. The base container is given a single null as its init parameter, which
 * becomes the page's file path when the request names no file.
 */
using System;

namespace Ozeki
{
    public class OzGPC_SessionContainerRobotControllerHome : OzGPC_SessionContainer<Page_Home_RobotController>
    {
        public OzGPC_SessionContainerRobotControllerHome(OzSessionType operationMode)
            :base(operationMode, new object[]{null})
        { }

        protected override OzGPC CreateGPC(OzHttpRequestParamsBasic request)
        {
            try
            {
                string encodedFilePath;
                // The File parameter carries a Base64 path with marker characters at the front;
                // they are trimmed before decoding, then the page is built on that path.
                if (request.RequestParamList.TryGetValue("File", out encodedFilePath))
                {
                    string filePath = CyneTraStrings.DecodeFromBase64String(encodedFilePath.TrimStart("File__".ToCharArray()));
                    return (Page_Home_RobotController)Activator.CreateInstance(typeof(Page_Home_RobotController), new object[] { filePath });
                }
                // With no File parameter, InitParam holds one null, so the page starts as a new
                // file loaded with the executor's examples.
                return (Page_Home_RobotController)Activator.CreateInstance(typeof(Page_Home_RobotController), InitParam);
            }
            catch
            {
                // Any failure, such as a bad Base64 value or an error opening the file, is logged
                // and turns into a null page instead of being thrown.
                OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Error, "Error during initialization instance of " + typeof(Page_Home_RobotController).Name + ".");
                return null;
            }
        }
    }
}
