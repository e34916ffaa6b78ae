using System.Collections.Generic;

namespace Ozeki.Camera
{
    /// <summary>
    /// The User Manager provides control over the user settings on the IP Camera.
    /// With the services, the user can be created, removed or even edited.
    /// </summary>
    public interface IUserManager
    {
        /// <summary>
        /// Gets all the current users on the IP camera.
        /// </summary>
        /// <returns>List of ICameraUser objects</returns>
        List<ICameraUser> GetUsersList();
        /// <summary>
        /// Creates a user on the IP camera.
        /// </summary>
        /// <param name="user">User of the camera.</param>
        void AddCameraUser(CameraUser user);
        /// <summary>
        /// Removes a user from the IP camera. Users can be removed based on their unique <paramref name="userName"/> parameter.
        /// </summary>
        /// <param name="userName">User to be removed's name.</param>
        void RemoveCameraUser(string userName);
        /// <summary>
        /// Modifies the user details.
        /// </summary>
        /// <param name="userName">Name of the camera user to be modified.</param>
        /// <param name="user">The new settings for the user.</param>
        void ModifyCameraUser(string userName, CameraUser user);
    }
}
