/*
 * Input model adding placeholder text plus row and column counts.
 */
namespace Ozeki;

public class OzGPC_CodeContentEditor_Model : OzGPC_Input_Model
{
	public string Placeholder { get; set; }

	public int Rows { get; set; }

	public int Cols { get; set; }

	public OzGPC_CodeContentEditor_Model()
	{
	}
}
