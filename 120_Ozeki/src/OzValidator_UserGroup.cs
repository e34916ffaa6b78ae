/*
 * Passes only when the parameter is a user group selection with at least one entry.
 */
namespace Ozeki
{
	public class OzValidator_UserGroup : OzValidator
	{
		public override string LongDescription
		{
			get
			{
				return "No user group assigned!";
				}
		}

		protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
		{
			var itemManagerSelection = param as OzItemManagerSelection<OzUserGroup>;
			if (itemManagerSelection == null)
			{
				errorMessage = "The value cannot be empty"; 
				return false;
			}

			errorMessage = ""; 
			// A present but empty selection fails with an empty error message.
			return itemManagerSelection.Count > 0;
		}
	}
}
