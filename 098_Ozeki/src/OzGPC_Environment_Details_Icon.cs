/*
 * Builds the environment summary tile. The inherited horizontal list is emptied and refilled with
 * an SVG picture and an "Environment details" data field. The tile's Content is set to the full
 * environment details panel.
 */
namespace Ozeki
{
    public class OzGPC_Environment_Details_Icon :
        OzGPC_PerformanceEntry_LineChart
    {
        public OzGPC_Environment_Details_Icon() : base()
        {
            AddClass("SystemIcon");

            HorizontalList.Clear(false);

            OzGPC_Image image = new OzGPC_Image(
                "OzGPC_Environment_Details_Icon.svg", "details");
            image.CSS.Box.MinWidth = "50px";
            image.CSS.Box.MinHeight = "30px";

            image.CSSUpdate();
            image.Class = "LittleChart";

            HorizontalList.Add(image, "auto", "30px");

            var data = new OzGPC_SystemData("Environment details");
            data.SystemInfo.Class = "SystemInfoLittleChart";

            HorizontalList.Add(data);

            Content = new OzGPC_Environment_Details_Performance();
        }


    }
}
