namespace Ozeki
{
	/// <summary>
	/// The model attribute ties this control to OzGPC_Nav_Model, whose constructor sets the tag so
	/// the control renders as a nav element.
	/// </summary>
	[OzA_Model(typeof(OzGPC_Nav_Model), "Nav")]
	public class OzGPC_Nav:OzGPC_Container
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OzGPC_Nav"/> class.
		/// </summary>
		public OzGPC_Nav()
			:base()
		{

		}
	}

	/// <summary>
	/// Defines the <see cref="OzGPC_Nav" /> properties.
	/// </summary>
	public class OzGPC_Nav_Model : OzGPC_Container_Model
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OzGPC_Nav_Model"/> class.
		/// </summary>
		public OzGPC_Nav_Model()
		{
			// Only the tag differs from the container model; everything else is inherited.
			Tag = "nav";
		}
	}
}
