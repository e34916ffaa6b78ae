/*
 * Two camera event subscription kinds, PullPoint and Base, with explicit values.
 */
namespace Ozeki.Camera
{
    public enum CameraSubscriptionType { PullPoint = 10, Base = 20 }
}
