/*
 * Smaller 35x35 variant of the camera thumbnail icon; only the resolution differs.
 */
namespace Ozeki
{
    public class OzGPC_CameraThumbnail_Mini : OzGPC_CameraThumbnail_Icon
    {
        public OzGPC_CameraThumbnail_Mini(OzC_Camera camera) : base(camera)
        {
        }

        protected override void SetResolution()
        {
            Resolution(35, 35);
        }
    }
}
