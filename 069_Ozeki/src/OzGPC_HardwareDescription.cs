/*
 * Builds a horizontal row of labels, 5px apart, showing the device's hardware category when it is
 * known, then its device name.
 */
namespace Ozeki {
    public class OzGPC_HardwareDescription : OzGPC_List {
        public OzGPC_HardwareDescription(OzHardwareDescription description) {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "5px";

            if (description.HardwareCategory != OzHardwareCategory.Unknown)
                Add(new OzGPC_LabelEnum(description.HardwareCategory));

            Add(new OzGPC_Label(description.DeviceName));
        }
    }
}
