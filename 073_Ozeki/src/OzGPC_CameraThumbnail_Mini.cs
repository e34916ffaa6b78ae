/*
 * Same camera thumbnail icon, drawn at 35 by 35 instead of 96 by 96.
 */
namespace Ozeki;

public class OzGPC_CameraThumbnail_Mini : OzGPC_CameraThumbnail_Icon {

    public OzGPC_CameraThumbnail_Mini(OzC_Camera camera) : base(camera) {
    }

    protected override void SetResolution() {
        Resolution(35, 35);
    }
}
