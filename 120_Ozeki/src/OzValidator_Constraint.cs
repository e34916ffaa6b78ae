namespace Ozeki
{
	/// <summary>
	/// Shows a failed item manager constraint (an OzConstraint) as a form input error; the
	/// constraint's ToString is its message. The check itself is done by the item manager, so
	/// Validation only reports the failure.
	/// </summary>
	public class OzValidator_Constraint : OzValidator
	{
		private readonly object _constraint;

		public OzValidator_Constraint(object constraint)
		{
			_constraint = constraint;
		}

		public override string LongDescription
		{
			get
			{
				return _constraint?.ToString() ?? "";
			}
		}

		protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
		{
			errorMessage = LongDescription;
			return false;
		}
	}
}
