/*
 * Lists the card brands a payment can be made with, each carrying a display name for user-facing
 * text. Unknown is an alias of Undefined, not a separate value.
 */
using System.Xml.Serialization;

namespace Ozeki
{
	public enum OzEnum_CreditCardType
	{
		[OzA_NiceTypeName("Undefined")]
		Undefined,
		/// <summary>
		/// Unknown shares value 0 with Undefined, so Visa takes the next value, 1, and each later
		/// member counts up from there.
		/// </summary>
		Unknown = Undefined,
		[OzA_NiceTypeName("Visa/Delta/Electron")]
		Visa,
		[OzA_NiceTypeName("MasterCard")]
		MasterCard,
		[OzA_NiceTypeName("American Express")]
		AmericanExpress,
		[OzA_NiceTypeName("Discover")]
		Discover,
		[OzA_NiceTypeName("JCB")]
		JCB,
		[OzA_NiceTypeName("InstaPayment")]
		InstaPaymentCard,
		[OzA_NiceTypeName("DinersClub")]
		DinersClub,
		[OzA_NiceTypeName("CarteBlanch")]
		CarteBlanche,
		[OzA_NiceTypeName("BCGlobal ")]
		BCGlobal,
		[OzA_NiceTypeName("KoreanLocal")]
		KoreanLocal,
		[OzA_NiceTypeName("LaserCard")]
		LaserCard,
		[OzA_NiceTypeName("Maestro")]
		Maestro,
		[OzA_NiceTypeName("Solo")]
		Solo,
		[OzA_NiceTypeName("SwitchCard")]
		SwitchCard,
		[OzA_NiceTypeName("UnionPay")]
		UnionPay,
		/// <summary>
		/// Other is the catch-all for brands not listed, and is shown simply as "Credit card".
		/// </summary>
		[OzA_NiceTypeName("Credit card")]
		Other
	}
}
