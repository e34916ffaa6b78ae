/*
 * Base for validators that check a whole form instance and add invalid values to a list; the
 * two-argument overload runs the check and discards the error message.
 */
namespace Ozeki
{
	public abstract class OzValidator_FullForm
	{
		public abstract void Validation(object instance, System.Collections.Generic.List<OzInvalidValue> invalidValues, out string errorMessage);

		public void Validation(object instance, System.Collections.Generic.List<OzInvalidValue> invalidValues)
		{
                string errorMessage;
                Validation(instance, invalidValues, out errorMessage);
		}
	}
}
