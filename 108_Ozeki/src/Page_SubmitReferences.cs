/*
 * Page that shows the grid returned by the delivery-report data set's GUI method, stretched to
 * full width.
 */
namespace Ozeki
{
    [OzA_Icon("ReplyEnvelope_toolbar.svg")]
    [OzA_NiceTypeName("Submit references")]
    [OzA_Description("Submit reference IDs are used for delivery report matching.")]
    public class Page_SubmitReferences : OzGPC_List
    {
        public Page_SubmitReferences()
        {
            var grid = OzRouterDeliveryReport.DataSet.GUI();
            Add(grid);
            CSS.Box.Width = "100%";
            CSSUpdate();
        }
    }
}
