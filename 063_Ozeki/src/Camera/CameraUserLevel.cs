/*
 * Access levels of a camera user account, from Anonymous up to Operator.
 */
namespace Ozeki.Camera
{
    public enum CameraUserLevel { Anonymous = 0, User = 10, Extended = 20, Administrator = 30, Operator = 40 }
}
