/*
 * Month combo box over OzEnum_Month that reads and writes its value as a plain int.
 */
namespace Ozeki
{
    public class OzGPC_ComboBox_Month : OzGPC_ComboBox_Enum<OzEnum_Month>
    {
        public void SetIntValue(int month)
        {
            Value = (OzEnum_Month)month;
        }

        public int GetIntValue()
        {
            return (int)Value;
        }
    }
}
