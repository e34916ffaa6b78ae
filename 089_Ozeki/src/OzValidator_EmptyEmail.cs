namespace Ozeki;

/// <summary>
/// The validator for values that are empty emails
/// </summary>
public class OzValidator_EmptyEmail : OzValidator
{
	/// <summary>
	/// Get the long description for the validator
	/// </summary>
	public override string LongDescription => "This value cannot be empty .";

	/// <summary>
	/// Executes validation on the given email
	/// </summary>
	/// <param name="request">The http request</param>
	/// <param name="sender">The GPC that is validated</param>
	/// <param name="param">Parameter for the validation</param>
	/// <param name="errorMessage">Error message to show if the validation fails</param>
	/// <returns>True if the validation passes</returns>
	protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
	{
		errorMessage = "";
		// Tags are stripped first, so markup with no text counts as empty. param must not be null,
		// since calling ToString on null throws.
		return !string.IsNullOrEmpty(CyneTraStrings.HTMLRemoveTags(param.ToString()));
	}
}
