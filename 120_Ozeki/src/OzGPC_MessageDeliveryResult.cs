/*
 * Builds a horizontal row that pairs a delivery-status icon with a label showing the status's nice
 * type name. The status constructor first runs the default one to set the orientation.
 */
using Ozeki;

namespace Ozeki;

class OzGPC_MessageDeliveryResult : OzGPC_List
{
    public OzGPC_MessageDeliveryResult() {
        Orientation = OzListItemType.Horizontal;
    }

    public OzGPC_MessageDeliveryResult(OzMessageDeliveryStatus result):
        this() {
        var putImg = new OzGPC_MessageDeliveryResultImg(result);
        var text = new OzGPC_Label(OzA_NiceTypeName.Get(result));

        this.AddItems(putImg, text);
        }
        }
