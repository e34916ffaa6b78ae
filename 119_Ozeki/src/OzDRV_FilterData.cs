/*
 * Holds the report filter choices that OzGPC_DRV_DisplayReport.Display reads.
 */
namespace Ozeki
{
    public class OzDRV_FilterData
    {
        public string Item;
        public string Dayfrom;
        public string Dayto;
        public string Format;
        public string Direction;
        public string ConnectionID;
    }

}
