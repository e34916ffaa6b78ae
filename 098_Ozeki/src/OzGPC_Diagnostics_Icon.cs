/*
 * Entry that swaps the inherited line-chart row for a centered diagnostic image in a bordered box
 * and a "Diagnostics" label, and holds an OzGPC_Diagnostics panel as its content.
 */
namespace Ozeki
{
    public class OzGPC_Diagnostics_Icon : OzGPC_PerformanceEntry_LineChart
    {       
        public OzGPC_Diagnostics_Icon()
            : base()
        {
            var className = Class + " SystemIcon";
            Class = className;

            // Clears the row that the base constructor filled with the line chart, so the image
            // comes first.
            HorizontalList.Clear(false);

            var image = new OzGPC_Image("diagnostic.jpg", "diagnostic");
            image.Class = "DiagnosticIcon";

            var horizontalList1 = HorizontalList.Add(image, "100px", "auto");
            horizontalList1.CSS.Box.JustifyContent = BoxJustifyContent.Center;
            horizontalList1.CSS.Box.Display = BoxDisplay.Flex;
            horizontalList1.CSS.Border.Border = "1px solid steelblue";
            horizontalList1.CSSUpdate();

            var systemData = new OzGPC_SystemData("Diagnostics");
            HorizontalList.Add(systemData);

            Content = new OzGPC_Diagnostics();
        }

        public override void Update(bool refresh)
        {
            // Overridden to do nothing, because this entry has no chart data to update.
            return;
        }
    }
}
