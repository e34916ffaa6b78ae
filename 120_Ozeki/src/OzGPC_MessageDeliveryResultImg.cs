/*
 * Shows an icon for a delivery status: green for fully submitted, delivered or viewed states, and
 * red for partial or failed ones. It is hidden before submission, and every case is sized 16 by 16
 * pixels.
 */
namespace Ozeki;

public class OzGPC_MessageDeliveryResultImg : OzGPC_Image
{
    public OzGPC_MessageDeliveryResultImg() { }
    public OzGPC_MessageDeliveryResultImg(OzMessageDeliveryStatus result) {
        // Statuses not listed here fall through with no Src and no display change, but they still
        // get the size set below.
        switch (result) {
            case OzMessageDeliveryStatus.Submitted:
            case OzMessageDeliveryStatus.Delivered:
            case OzMessageDeliveryStatus.Viewed:
                Src = "green_connected.png";
                this.CSS.Box.Display = BoxDisplay.Inline_Block;
                break;
            case OzMessageDeliveryStatus.PartiallySubmitted:
            case OzMessageDeliveryStatus.PartiallyDelivered:
            case OzMessageDeliveryStatus.SubmitFailed:
            case OzMessageDeliveryStatus.DeliveryFailed:
                Src = "red_disconnected.png";
                this.CSS.Box.Display = BoxDisplay.Inline_Block;
                break;
            // A message that is not yet submitted has nothing to show, so the icon is hidden
            // rather than given an image.
            case OzMessageDeliveryStatus.NotYetSubmitted:
                this.CSS.Box.Display= BoxDisplay.None;
                break;
        }
                    this.CSS.Box.Width = "16px";
                    this.CSS.Box.Height = "16px";
        this.CSSUpdate();
    }
}
