/*
 * Fills the settings object's mmscList with a fixed table of several hundred ozMMSCEntry records.
 * makeArray is the only method: for each record it creates a new entry, assigns its seven string
 * fields (country, serviceprovider, URL, wapgw, gprsapn, gprslogin, gprspass), and passes the
 * entry with its own key to mmscList.Add, then moves on to the next block. Every value and every
 * key is a literal string of hexadecimal characters stored exactly as written; nothing here
 * converts, checks or looks any of them up. mmscList must already exist before makeArray is
 * called, and the method only adds to it, so anything it already held stays there.
 */
namespace quareZo
{
public partial class quareZoSettings
{
	/// <summary>
	/// There are no branches, loops or return values; control runs from the first block to the
	/// last. Each block is independent, so adding, removing or reordering a block changes only
	/// which records reach mmscList and the order in which Add receives them. Every key is fixed,
	/// so a second call on the same mmscList adds each key again. If mmscList is a keyed collection
	/// such as Dictionary, Hashtable or SortedList, that second call throws at the first repeated
	/// key. The same happens if a new block reuses a key that is already in the table.
	/// </summary>
	public void makeArray()
    {
		// One local variable serves every record. It only points at the entry currently being
		// filled, and each block reassigns it before writing any field, so no value carries over
		// from one block to the next.
		ozMMSCEntry ozmmsc;

		// Each block must start with its own new instance. If ozMMSCEntry is a reference type and
		// this line were left out of a block, the field writes that follow would overwrite the
		// record already stored under the previous key, and both keys would then share one object.
		ozmmsc = new ozMMSCEntry();
		// No conversion happens in this method, so each value comes back out of mmscList exactly
		// as written. A new record has to be written in the same form as its neighbours to be read
		// the same way.
		ozmmsc.country = "96C3BB81C2C07FACB7BDC0B67CA7";
		ozmmsc.serviceprovider = "83A9725ACCBEC8CDB36F9CC17BADAF87837F";
		ozmmsc.URL = "A9C9C67D978B8ECEBBC287B481689D898B3CC3C1CCC5C2C0C6D33CC7C3C3";
		ozmmsc.wapgw = "6E817F36898F8D8A7A7D8B7B386667";
		ozmmsc.gprsapn = "9EC4BA77BAC0C6C177ACC87B6BA4A2";
		// gprslogin and gprspass hold the same string here, but they are assigned separately, so
		// changing one in a later edit leaves the other as it is.
		ozmmsc.gprslogin = "A3C9";
		ozmmsc.gprspass = "A3C9";
		// The key is a separate literal and is not built from country or serviceprovider. Two
		// records can share those fields and still be stored under different keys.
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A85A92291B6A9B96EB96795C0C2C9BCB367C8",ozmmsc);

		// The second record repeats the first record's country, URL, wapgw, gprsapn, gprslogin and
		// gprspass strings. Only serviceprovider and the key differ, and the two keys match except
		// for their last several characters.
		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "96C3BB81C2C07FACB7BDC0B67CA7";
		ozmmsc.serviceprovider = "83A9725ACCBEC8CDB36F9BC780A3A87F9180";
		ozmmsc.URL = "A9C9C67D978B8ECEBBC287B481689D898B3CC3C1CCC5C2C0C6D33CC7C3C3";
		ozmmsc.wapgw = "6E817F36898F8D8A7A7D8B7B386667";
		ozmmsc.gprsapn = "9EC4BA77BAC0C6C177ACC87B6BA4A2";
		ozmmsc.gprslogin = "A3C9";
		ozmmsc.gprspass = "A3C9";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A85A92291B6A9B96EB96794C6C7BFB5AB75C9",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "93C0B87EBFBD7CA9B4BABDB379A4";
		ozmmsc.serviceprovider = "8178A6";
		ozmmsc.URL = "A6C6C37A94888BCBB8BFB97D71A7A98A496DC487BABBC087";
		ozmmsc.wapgw = "667B77308281848473748175335F60";
		ozmmsc.gprsapn = "A3B7BA";
		// Empty login and password are set explicitly to empty strings, not left unset, so readers
		// of this record get "" for these fields. Every block assigns all seven fields, so no
		// field is ever left at its default value.
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A867B59",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// This country string appears again in several later records that are not next to this
		// one. The table is therefore not ordered by country, and grouping records by country
		// means scanning the whole list.
		ozmmsc.country = "90BDB57BBCBA79A6B1B7BAB076A1";
		ozmmsc.serviceprovider = "81C1B17ABF76A6CAAAB2BFB1";
		ozmmsc.URL = "A3C3C077918588C8B5BCB67A7B61A1837A70B6BB82ACBF83C1C5418C807A8B";
		ozmmsc.wapgw = "6E8587378B8D8F8B7C7C867C396766";
		ozmmsc.gprsapn = "A1B2C26A87CDC6";
		ozmmsc.gprslogin = "B0C2B179";
		// A non-empty gprslogin paired with an empty gprspass is stored exactly as written;
		// nothing in this method requires the two fields to be both filled or both empty.
		ozmmsc.gprspass = "";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A89C767B7AF679D71B6B0BEB6",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "90BDB57BBCBA79A6B1B7BAB076A1";
		ozmmsc.serviceprovider = "88B0BA7F77AABEC7ADACC2B9";
		ozmmsc.URL = "A3C3C077918588C8B5BC81B968A2AC848A76B8CAC377BEBAC0943F84807C";
		ozmmsc.wapgw = "6D89823688888A8A79838D7B38696B";
		ozmmsc.gprsapn = "A9BDC036C5B8C8D4B9BCC3BB7CA463837E7C";
		ozmmsc.gprslogin = "A8BCBF";
		ozmmsc.gprspass = "A8BCBF";
		// The keys from the first record up to about here all begin with the same long run of
		// characters and differ only toward their ends. A new key typed into this area must not
		// accidentally match an existing one.
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A90B670BC679BB56EB9AAC1BE",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "95C2BA80C1BF7EABB6BCBFB57BA6";
		ozmmsc.serviceprovider = "8DB5BF847CAFC3CCB2B1C7BE";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC186BE6DA7B1898F7BBDCFC87CC3BFC59944898581";
		ozmmsc.wapgw = "6D89823688888A8A79838D7B386966";
		ozmmsc.gprsapn = "A9BDC036C8C9C9CABDB9BBBC36A39A89";
		ozmmsc.gprslogin = "ADC1C473CB";
		ozmmsc.gprspass = "ADC1C473CB";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A90B670BC679BB56EB9AAC1BE747EBD782B",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// The URL, wapgw, gprsapn and empty credentials here are the same strings as in the fourth
		// record. Each block holds its own copy of these values rather than referring to a shared
		// constant, so editing one copy leaves the other unchanged.
		ozmmsc.country = "90BDB57BBCBA79A6B1B7BAB076A1";
		ozmmsc.serviceprovider = "88BEAE70C3BB79B2B7BBBFB0";
		ozmmsc.URL = "A3C3C077918588C8B5BCB67A7B61A1837A70B6BB82ACBF83C1C5418C807A8B";
		ozmmsc.wapgw = "6E8587378B8D8F8B7C7C867C396766";
		ozmmsc.gprsapn = "A1B2C26A87CDC6";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A90C464ADB3AC7059C3B9BEB5",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "95C2BA80C1BF7EABB6BCBFB57BA6";
		ozmmsc.serviceprovider = "8F867161A7";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC1BB7F79A6AC478C3E7DBEC87CCAC58B973C89877E";
		ozmmsc.wapgw = "6D89803689888D8A7B7A847B396E6A";
		ozmmsc.gprsapn = "B3B1BD36C78988BFB878C9B8";
		ozmmsc.gprslogin = "AF86C86DCC";
		ozmmsc.gprspass = "B0B5C47FD3CAD0C4";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A9287229992",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EBBB379BAB877A4AFB5B8AE749F";
		ozmmsc.serviceprovider = "887F6A5AA0";
		ozmmsc.URL = "A1C1BE758F8386C6B3BAB478729FA540853776B7C175C3BE8490358280";
		ozmmsc.wapgw = "6C887F3588878C897A79837A386D69";
		ozmmsc.gprsapn = "ABB0C568C5BAC0CA76B8857A6AA3628983";
		ozmmsc.gprslogin = "A9AEC366C3B8BEC8";
		ozmmsc.gprspass = "A9AEBD78CCC3C9BD";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A92872299926778788670",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// This record's URL, wapgw and gprsapn match those of the fourth and seventh records,
		// while its country and serviceprovider differ. The same endpoint strings can appear under
		// more than one country.
		ozmmsc.country = "8FBCB47ABBB978A5B0B6B9AF75A0";
		ozmmsc.serviceprovider = "89BEAC7276A2C7BCB0B4B7";
		ozmmsc.URL = "A2C2BF76908487C7B4BBB5797A60A082796FB5BA81ABBE82C0C4408B7F798A";
		ozmmsc.wapgw = "6E8587378B8D8F8B7A7B867C396766";
		ozmmsc.gprsapn = "A1B2C26A87CDC6";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A92C563B06794BF64BDB3B7",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// The country string set here is the same one used by the first two records; records for
		// one country are spread through the table rather than kept together.
		ozmmsc.country = "96C3BB81C2C07FACB7BDC0B67CA7";
		ozmmsc.serviceprovider = "90C7B37BC4C1";
		ozmmsc.URL = "A9C9C67D978B8ECEBBC287C17F9BA881833BB3CB88C4C18A";
		ozmmsc.wapgw = "6783793083878C847576827532605F";
		ozmmsc.gprsapn = "A5BCA870B9B6C1C3B6";
		ozmmsc.gprslogin = "90C7B37BC4C1";
		ozmmsc.gprspass = "8ECABE81C6C9C4C5B7B0";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A92C763B2AEAC",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CB9B177B8B675A2ADB3B6AC729D";
		ozmmsc.serviceprovider = "8B789572B5BBC1BC";
		ozmmsc.URL = "9FBFBC738D8184C4B1B8B276775D9D7F766CB2B77EA8BB7FBDC13D887C7687";
		ozmmsc.wapgw = "6E8587378B8D8F8B7C7C867C396766";
		ozmmsc.gprsapn = "A4B6BC6ECBB9C78BBE78C2BD6B9FA27B487EB7";
		ozmmsc.gprslogin = "ACBEAD75";
		ozmmsc.gprspass = "AEACB8";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A97824FB3A9B0BC67",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "94C1B97FC0BE7DAAB5BBBEB47AA5";
		ozmmsc.serviceprovider = "93B4BC767BAEBECBB76DA4BF6DA1A47D";
		ozmmsc.URL = "A7C7C47B95898CCCB9C0BA7E7F65A5877E74BABF86B0C387C5C94590847E8F";
		ozmmsc.wapgw = "6E8587378B8D8F8B7C7C867C396766";
		ozmmsc.gprsapn = "A1B2C26A87CDC6";
		ozmmsc.gprslogin = "B4C6B57D";
		ozmmsc.gprspass = "";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A97B66EAF679BB16EBF679FC0B6BFB3AB",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// This record has a longer gprsapn than most of its neighbours, and its login and password
		// differ from each other. Field lengths vary freely, and the method neither pads nor
		// truncates them.
		ozmmsc.country = "90BDB57BBCBA79A6B1B7BAB076A1";
		ozmmsc.serviceprovider = "8FB4BF6AC676A6CAAAB2BFB1";
		ozmmsc.URL = "A3C3C077918588C8B5BCB67A74A1A742873978B9C377C5C08692378482";
		ozmmsc.wapgw = "6C887F3588878C897A79837A386D69";
		ozmmsc.gprsapn = "ABC1B177B8CF87CFADBCB6BB34A1A3768173AF84B7B8BD";
		ozmmsc.gprslogin = "AFB4BF6AC6CDBACB";
		ozmmsc.gprspass = "ABB0BF7ACEC5CBBF";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A97BA75A7B6679D71B6B0BEB6",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "96C3BB81C2C07FACB7BDC0B67CA7";
		ozmmsc.serviceprovider = "95BEBF76C0CB";
		ozmmsc.URL = "A9C9C67D978B8ECEBBC2BC808167A7898076BCC188B2C589C7CB4792868091";
		ozmmsc.wapgw = "6E8587378B8D8F8B7A7B867C396766";
		ozmmsc.gprsapn = "A1B2C26A87CDC6";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A97BE6FADAAB6",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "91BEB67CBDBB7AA7B2B8BBB177A2";
		ozmmsc.serviceprovider = "90BFC26BB9C57AA9B8ACBDB96D";
		ozmmsc.URL = "A4C4C178928689C9B6BDB77B7C62A2847B71B7BC83ADC084C2C6428D817B8C";
		ozmmsc.wapgw = "6E8587378B8D8F8B7C7C867C396766";
		ozmmsc.gprsapn = "A1B2C26A87CDC6";
		ozmmsc.gprslogin = "B1C3B27A";
		ozmmsc.gprspass = "";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A97C477A7A8B5704FC3A9BBBDB9",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "95C2BA80C1BF7EABB6BCBFB57BA6";
		ozmmsc.serviceprovider = "95C8BA78C5CFD780A4AFCAB674A8AE8C82";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC1BB7F8066A6887F75BBC087B1C488C6CA4691857F90";
		ozmmsc.wapgw = "6E8587378B8D8F8B7C7C867C396766";
		ozmmsc.gprsapn = "A1B2C26A87CDC6";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A98C96BB0B0BBC922ABA8C4B6BCC5BCB967",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "91BEB67CBDBB7AA7B2B8BBB177A2";
		ozmmsc.serviceprovider = "92B9BF6FC1C57AA9B8ACBDB96D";
		ozmmsc.URL = "A4C4C178928689C9B6BD82C371A79C7E8775BAB9BEB6B684B0CA36CABC8592878882";
		ozmmsc.wapgw = "718D843A8C8E8E8E7E848E7F3C696A";
		ozmmsc.gprsapn = "A7C3C57B8AD1C7D2B4B7C6BE7B9BA285823AC4C6";
		ozmmsc.gprslogin = "B1C3B27A";
		ozmmsc.gprspass = "";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A99BE74ABB0B5704FC3A9BBBDB9",ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// The country and serviceprovider strings here are new in the table. The same wapgw string
		// appears again in the next record, which has a different country.
		ozmmsc.country = "8DBAB278B9B776A3AEB4B7AD739E";
		ozmmsc.serviceprovider = "8EBBAD65BAC2C4BD65";
		ozmmsc.URL = "A0C0BD748E8285C5B2B97EBF739592778472AC81B4B57BC7B48677B6BFBDC2B8C8BF82BFB677";
		ozmmsc.wapgw = "6A7D7B32858B898676798777346263";
		ozmmsc.gprsapn = "A8BC777AC3B7B7BEB4B4B57767A05F8680";
		ozmmsc.gprslogin = "AFADB9";
		ozmmsc.gprspass = "AFADB9";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A99C466A5ADB6BE6774", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// wapgw matches the previous record, while URL and gprsapn differ. A shared value in one
		// field says nothing about the other fields.
		ozmmsc.country = "8EBBB379BAB877A4AFB5B8AE749F";
		ozmmsc.serviceprovider = "8FBCAE66BBC3C5BE6679";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA7FC0749693788573AD82B5B67CC8B58778B7C0BEC3B9C9C083C0B778";
		ozmmsc.wapgw = "6A7D7B32858B898676798777346263";
		ozmmsc.gprsapn = "AFADB932CAC2BAB9ABB5BEAE3294A03F8A6F";
		ozmmsc.gprslogin = "B0AEBA";
		ozmmsc.gprspass = "B0AEBA";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A99C466A5ADB6BE677479", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "90BDB57BBCBA79A6B1B7BAB076A1";
		ozmmsc.serviceprovider = "92B0C26C77AABEC7ADACC2B9";
		ozmmsc.URL = "A3C3C077918588C8B5BC81BF7CA69A817970B684B7B8BD84B9C77AB7";
		ozmmsc.wapgw = "6C7F7D348685918877798B79376C6C";
		ozmmsc.gprsapn = "A7BBBE";
		ozmmsc.gprslogin = "A8BCBF";
		ozmmsc.gprspass = "A8BCBF";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A9AB678A9679BB56EB9AAC1BE", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8FBCB47ABBB978A5B0B6B9AF75A0";
		ozmmsc.serviceprovider = "93B3BE26AABAC4BFAAB7BF";
		ozmmsc.URL = "A2C2BF76908487C7B4BBB5797A60A082796FB5BA81ABBE82C0C4408B7F798A";
		ozmmsc.wapgw = "6E8587378B8D8F8B7C7C867C396766";
		ozmmsc.gprsapn = "A1B2C26A87CDC6";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A9CBA75649BACBC67B7B6BF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "92BFB77DBEBC7BA8B3B9BCB278A3";
		ozmmsc.serviceprovider = "87B6C07CBED17BB1AFB7BAB178A3";
		ozmmsc.URL = "A5C5C27993878ACAB7BE83C17EA89C837B72B886B9BABF86BBC97CB9";
		ozmmsc.wapgw = "6C7F7D348685918877798B79376C6C";
		ozmmsc.gprsapn = "A7BBBE";
		ozmmsc.gprslogin = "AABEC1";
		ozmmsc.gprspass = "AABEC1";
		mmscList.Add("90BFC0C8678F524DACB4ADB8B6C275316A8DBA74B7ACC07056B9B3B7B4C3C3", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// Beginning with this record, keys no longer share the long leading run used until now.
		// Key length also varies from record to record, and no length is enforced here.
		ozmmsc.country = "8EC4C06EC0CB";
		ozmmsc.serviceprovider = "8EC4C06EC0CB7FB5B3BBBEB57CA7";
		ozmmsc.URL = "A9C9C67D978B8ECEBBC287C17F9BA881833BB6CE";
		ozmmsc.wapgw = "6F8B81388B8F948C7B7D867D3C6767";
		ozmmsc.gprsapn = "ADC4B078C1BE8ABFAEC0BB";
		ozmmsc.gprslogin = "B0C7B37BC4C1";
		ozmmsc.gprspass = "B0C7B37BC4C1";
		mmscList.Add("88C0C5B5659A52316393B5C2A8B8C4229EA8C167A7B6B4", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// A short country string and a three-character serviceprovider string are stored in the
		// same form as longer ones; length carries no special meaning in this method.
		ozmmsc.country = "8AC9B379D6";
		ozmmsc.serviceprovider = "959E9F";
		ozmmsc.URL = "A9C9C67D978B8ECEBBC287C676A76883923CC3C1CCC5C2C0C6D33CC7C3C3";
		ozmmsc.wapgw = "6E8180368A8A8A8A7A7D847B386D6E";
		ozmmsc.gprsapn = "A9BDC036CCC0C78AB2BE";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("84C5B8C07B4B6122978F93", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FBEA86ECB";
		ozmmsc.serviceprovider = "8CB9AB63B8C0C2BB6393BBB56BA3947B";
		ozmmsc.URL = "9EBEBB728C8083C3B0B77CBD719390758270AA7FB8B87AC3ACC778BBB0B9C780BFB7C4";
		ozmmsc.wapgw = "7186823B8E8E978F80818D803D6B6A";
		ozmmsc.gprsapn = "AEC2C53BD3CBC3C2B4BEC7B73BA3AE";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("84C5B8C07B4B612299B5AAB5ADC4C3676A92C270ADBBACBC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FBEA86ECB";
		ozmmsc.serviceprovider = "8DB3B566";
		ozmmsc.URL = "9EBEBB728C8083C3B0B77CBE6B9D933D7C76";
		ozmmsc.wapgw = "6E817F368A8B8F8A7B7E887B396565";
		ozmmsc.gprsapn = "A9BDC036CFC0C8C0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("84C5B8C07B4B61229AAFB4B8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "83C0B072B7C3BC";
		ozmmsc.serviceprovider = "87B3BF6BC5C7";
		ozmmsc.URL = "A2C2BF76908487C7B4BB80B87FA098877C75BB83BCAD";
		ozmmsc.wapgw = "7085813A8C93938E7D868D7F3C716E";
		ozmmsc.gprsapn = "ADC1C43AC9D4CBC5C1B3C7C33AA29E";
		ozmmsc.gprslogin = "A7C7";
		ozmmsc.gprspass = "B1AFBB";
		mmscList.Add("84C3BCC063999622726693B9BBBAC474", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FBCAC6EB3BFB8";
		ozmmsc.serviceprovider = "857C";
		ozmmsc.URL = "9EBEBB728C8083C3B0B7B1756F9CA23D823473BAB47E83807787";
		ozmmsc.wapgw = "69857B3285898E86757F8077346865";
		ozmmsc.gprsapn = "AFADB932B8C2C286AEAB";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("84C3BCC06399962272669586", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "81BEAE70B5C1BA";
		ozmmsc.serviceprovider = "877E6936";
		ozmmsc.URL = "A0C0BD748E8285C5B2B9B377719EA43F843675BCB68085827989";
		ozmmsc.wapgw = "69857B3285898E86757F8077346865";
		ozmmsc.gprsapn = "A8BC777BB5C384C77774B9AE";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("84C3BCC063999622726695866787", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88C1B47AC9BFD0C8AD6D";
		ozmmsc.serviceprovider = "84CBB370C7BDCCCC";
		ozmmsc.URL = "A7C7C47B95898CCCB9B085C87766A67D9039B7BE87C0B9CBC6CA70CCC77DCAC7CE";
		ozmmsc.wapgw = "718382398C8F8F8D7E81877E3B6D68";
		ozmmsc.gprsapn = "B6CAC739D3C6CACCBF7BC5B57F";
		ozmmsc.gprslogin = "B7BFB77BCDCD";
		ozmmsc.gprspass = "AFC5BF83C7";
		mmscList.Add("84BFBBC37090A56BA4666683679ACD65AFAFB871B1", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "86C3B375BAC6BF";
		ozmmsc.serviceprovider = "93C0B26ABFC7C9C26A";
		ozmmsc.URL = "A5C5C27993878AD4C1C283C4789A977C8977B186BFB081C4BBCF";
		ozmmsc.wapgw = "687D793284858A86757B8977366161";
		ozmmsc.gprsapn = "A5B9BC32CAC2BAB9ABB5BEAE329F9685";
		ozmmsc.gprslogin = "A1C6B075C2C6";
		ozmmsc.gprspass = "A1C6B075C2C6";
		mmscList.Add("84C3BCC06399962272669CC3ABB6BB71B8A875", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87C0B379C8BECFC7AC6C";
		ozmmsc.serviceprovider = "87C0B379CDBAD0";
		ozmmsc.URL = "A6C6C37A94888BCBB8BFB97D7D98AB7C8773BBBDC6B3C3CAC28B6DC6C07C";
		ozmmsc.wapgw = "6E807F36898C8C8A7A80867B386D6D";
		ozmmsc.gprsapn = "A9BDC036CBB8CEC1B5B3C2B1779CA5878C36AEC6C2";
		ozmmsc.gprslogin = "B1B3C377C7CC";
		ozmmsc.gprspass = "B1B3C377C7CC";
		mmscList.Add("84BFBBC37090A56BA4666683679EC366B9B6B676", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "80B9AC72C1B7C8C0A565";
		ozmmsc.serviceprovider = "80B9AC72C6B3C9";
		ozmmsc.URL = "9FBFBC738D8184C4B1B8B27670635D717766ABC5C373AFC0B585";
		ozmmsc.wapgw = "687D793284848F867577897734626A";
		ozmmsc.gprsapn = "A5B9BC32BDC1BAC7B8A7C47671645F7F7A78";
		ozmmsc.gprslogin = "A4B8BB31BCC0B9C6B7A6C37570635E7E7977";
		ozmmsc.gprspass = "A0B87B";
		mmscList.Add("84BFBBC37090A56BA4666683679EC366B9B6B676646FBD822B", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "82BBAE74C3B9CAC2A7";
		ozmmsc.serviceprovider = "87A19D";
		ozmmsc.URL = "A1C1BE758F8386C6B3BAB47873A6A5407974B5";
		ozmmsc.wapgw = "6D827E378988948B7A7C857C39666F";
		ozmmsc.gprsapn = "ABC5C180BAC8";
		ozmmsc.gprslogin = "B0AEBA";
		ozmmsc.gprspass = "A7C1BD";
		mmscList.Add("84BFBBC37090A56BA466757495A9A8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88C1B47AC9BFD0C8AD";
		ozmmsc.serviceprovider = "93B8BC76CAC7D0C4B8";
		ozmmsc.URL = "A7C7C47B95898CCCB9C085C470A4A387897EB3C686B0C3C67F";
		ozmmsc.wapgw = "677C783183828685747D8876346560";
		ozmmsc.gprsapn = "A4B8BB";
		ozmmsc.gprslogin = "B6B4C0";
		ozmmsc.gprspass = "B6B4C03C8D8D";
		mmscList.Add("84BFBBC37090A56BA46675749BBAC16DB9B0C867B0", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// The country string here is longer than most others in the table. Like every value, it is
		// stored without being split, trimmed or checked.
		ozmmsc.country = "8CB9B177B8B67598B6A6B168489D99827577ABC5";
		ozmmsc.serviceprovider = "9BC0";
		ozmmsc.URL = "9FBFBC738D8184C4B1B87DAC785E91754E3B768282";
		ozmmsc.wapgw = "6F8480398B8B968D7C7E8F7E3B686C";
		ozmmsc.gprsapn = "A3C8";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("90BFC0C8678F5243B5A7A8748CC2BE74ABB7BA75647667B477", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "92BFB77DBEBC7B9EBCACB76E4EA39F887B7DB1CB";
		ozmmsc.serviceprovider = "82C5B77CBAC4BCD1";
		ozmmsc.URL = "A5C5C27993878ACAB7BE84C16EA8AC827F7DBF87C3B8C5";
		ozmmsc.wapgw = "7186823B8D8D918F7E7F89803D6D6A";
		ozmmsc.gprsapn = "AEC2C5";
		ozmmsc.gprslogin = "AABEC1";
		ozmmsc.gprspass = "AABEC1";
		mmscList.Add("90BFC0C8678F5243B5A7A8748CC2BE74ABB7BA756476679576BDBAB3BDB5CA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// The URL here breaks the pattern of the surrounding URL strings in its middle section,
		// but it is still assigned as one literal with no processing.
		ozmmsc.country = "92B4C56FC47A9ED1ADAFC0B1";
		ozmmsc.serviceprovider = "ACC2B274C7D3";
		ozmmsc.URL = "A7C7C47B95898C907C7B8A7E3E66694B4F45878A917D83D0B1D1";
		ozmmsc.wapgw = "687D79328483898675768277356464";
		ozmmsc.gprsapn = "A5B9BC35";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EB2CCB86B4B7374A4A8AFB56784756FB9A5BE6EBD", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8BADBE68BD7397CAA6A8B9AA";
		ozmmsc.serviceprovider = "A5BBAB6DC0CC";
		ozmmsc.URL = "A0C0BD748E82858975748377375F6244483E80838A767CC9AACA";
		ozmmsc.wapgw = "687D79328483898675768277356464";
		ozmmsc.gprsapn = "A5B9BC36";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EB2CCB86B4B7374A4A8AFB56784756FB9A5BE6EBD676FC6347D", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CAEBF69BE7498CBA7A9BAAB";
		ozmmsc.serviceprovider = "8CA18D2596A077A3879E9296";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA7FB86AA66085773F80848279";
		ozmmsc.wapgw = "7085813A8C8B8F8E7D7E897F3C696A";
		ozmmsc.gprsapn = "ADC1C43ACAC0D28EC0AF";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EB2CCB86B4B7374A4A8AFB5678475559E86754390679191599593", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "91C9B87ED4BECECAACBABA";
		ozmmsc.serviceprovider = "8DC4B078C1BE";
		ozmmsc.URL = "A6C6C37A94888B8F847E8480406F6548503B7B8C9184838881";
		ozmmsc.wapgw = "68847A3184888D85757A8076336062";
		ozmmsc.gprsapn = "A4B8BB";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EC8C0C87C90A46EA4B4AA747675A474ABB1BC67", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "92CAB97FD5BFCFCBADBBBB";
		ozmmsc.serviceprovider = "92C8BE7DC4CDC2";
		ozmmsc.URL = "A7C7C47B95898CCCB9C0BA7E7EADA68A857EB388BBB5";
		ozmmsc.wapgw = "7285833A8C8E938E7D818C7F3C706E";
		ozmmsc.gprsapn = "ADC1C43ACFD0CCD2B6C1BD7F6FA1";
		ozmmsc.gprslogin = "ACC0C3";
		ozmmsc.gprspass = "ACC0C3";
		mmscList.Add("8EC8C0C87C90A46EA4B4AA747675A877B8B5BE75A9", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "93CBBA80D6C0D0CCAEBCBC";
		ozmmsc.serviceprovider = "93CBBA7FCFBECDCD";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC186BF6DAD9E854B6FB795917E8C93";
		ozmmsc.wapgw = "6783793083878C8475757E75325F61";
		ozmmsc.gprsapn = "9BC0AC70C67FC7CDACB7C1AA719C5D727B";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EC8C0C87C90A46EA4B4AA747675A879B3B6C865B3B4", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8ABBA96CC1";
		ozmmsc.serviceprovider = "78B8AD71B4";
		ozmmsc.URL = "9FBFBC738D8184C4B1B87DA970959E714266B5BF";
		ozmmsc.wapgw = "6F8981388A8B8E8C7C848E7D3A696C";
		ozmmsc.gprsapn = "9FBFB478BBC6C9D1";
		ozmmsc.gprslogin = "84989B";
		ozmmsc.gprspass = "78988D5194";
		// The key here is among the shortest so far. mmscList.Add receives it exactly as written,
		// so short and long keys are handled the same way.
		mmscList.Add("8EC1B8BD704B612284B3ABC2A8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CBDAB6EC3";
		ozmmsc.serviceprovider = "8DB2B66ABBC3C5C2A9A8719774A89B858A66BA";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA7FB774A89B858A66BA82B5B6BB";
		ozmmsc.wapgw = "7186823B8E8F978F80848E803D6A6B";
		ozmmsc.gprsapn = "AEC2C53BCACBD5CAC1C3BAC43B9FAD";
		ozmmsc.gprslogin = "869CA04EA8A898AB86B4BEBD";
		ozmmsc.gprspass = "869CA04EA8A898AB";
		mmscList.Add("8EC1B8BD704B612297ABB2B9ADC4C36BADA4754FB3BDB0C376B5B9", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// In this record, gprslogin and gprspass begin with the same characters but have different
		// lengths; they are two unrelated literals and are never derived from each other.
		ozmmsc.country = "8DBEAC6FC4";
		ozmmsc.serviceprovider = "90BDAF67BCC4C6BF";
		ozmmsc.URL = "A2C2BF76908487C7B4BBB5797CA297747D75B7BA81ADC283BEBE78C9BBAECCC885BBC2C7";
		ozmmsc.wapgw = "687B7930828887847377807532605F";
		ozmmsc.gprsapn = "A3B7BA30C8C0B8B7A9B3BCAC309D9483";
		ozmmsc.gprslogin = "B1AFBB46CDB6C8";
		ozmmsc.gprspass = "B1AFBB37888A";
		mmscList.Add("8EC1B8BD704B612299B5AAB5ADC4C367", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CBFBF7CCDBEBBC8";
		ozmmsc.serviceprovider = "8BC0C171C5CCCD";
		ozmmsc.URL = "A4C4C178928689C9B6BDB787396565474A37B8C4C8AD";
		ozmmsc.wapgw = "708A833A8D91978E7D848E7F3C696A";
		ozmmsc.gprsapn = "ADC1C4";
		ozmmsc.gprslogin = "A9BDC0";
		ozmmsc.gprspass = "A9BDC0";
		mmscList.Add("8BC0C9C87792936E637566A3B7C9BE6FBFB6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88BBBB78C9BAB7C4";
		ozmmsc.serviceprovider = "8C9997";
		ozmmsc.URL = "A0C0BD748E8285C5B2B9B378";
		ozmmsc.wapgw = "667B77308382858473748075326065";
		ozmmsc.gprsapn = "A3B7BA6580C5C1C471B4C2";
		ozmmsc.gprslogin = "ACB9B7";
		ozmmsc.gprspass = "ACB9B772B9C7";
		mmscList.Add("8BC0C9C87792936E637566A894A3", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DC0C07DCEBFBCC9";
		ozmmsc.serviceprovider = "93C0B26ABFC7C9C2";
		ozmmsc.URL = "A5C5C27993878ACAB7BE84C16EA8AC827F7DBF87C3B8C5";
		ozmmsc.wapgw = "7386853B8D8F8F8F7E8190803D706D";
		ozmmsc.gprsapn = "B7B6C53BD3CBC3C2B4BEC7B73BAAAE";
		ozmmsc.gprslogin = "B3B2C1";
		ozmmsc.gprspass = "B3B2C1";
		mmscList.Add("8BC0C9C87792936E637566AAB6B9B668B9B1BA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "81B3BD73B7C3D1";
		ozmmsc.serviceprovider = "7F7B9B72CBC8";
		ozmmsc.URL = "A2C2BF76908487C7B4BB81B0769FA88646";
		ozmmsc.wapgw = "6D807E3587888C8978828A7A386967";
		ozmmsc.gprsapn = "A8BCBF35BCC6C5D0BB77B7B1";
		ozmmsc.gprslogin = "A7BBBE";
		ozmmsc.gprspass = "9FBEB77BC9";
		mmscList.Add("82B6C9C16399AB2272668B8197C1CA75", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88BAC47ABECAD8";
		ozmmsc.serviceprovider = "8E9A9656ACAA7FAEBDB1C2BE72";
		ozmmsc.URL = "A9C9C67D978B8ECEBBC288B77DA6AF8D";
		ozmmsc.wapgw = "6C7F7D3486878B8877818979376866";
		ozmmsc.gprsapn = "A7BBBE34BBC5C4CFBA76B6B0";
		ozmmsc.gprslogin = "AEC2C5";
		ozmmsc.gprspass = "A6C5BE82D0";
		mmscList.Add("82B6C9C16399AB22726693998B9EA4506A90C464ADB3AC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DAFB96FB3BFCD";
		ozmmsc.serviceprovider = "857C";
		ozmmsc.URL = "9EBEBB728C80838773728678305F5D464D3A75818173";
		ozmmsc.wapgw = "718D863A8D93908E7E7F8C7F3C6E6B";
		ozmmsc.gprsapn = "A9C2C571CEC9C3D4";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("82B6C9C16399AB2272669586", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "82B4BE74B8C4D2";
		ozmmsc.serviceprovider = "8A81";
		ozmmsc.URL = "A3C3C0779185888C78778B7D3564624B523F7A868678";
		ozmmsc.wapgw = "718D863A8D93908E7E7F8C7F3D6A6D";
		ozmmsc.gprsapn = "B0BDBF80C1CDCCC5C17CC1BF809EAB848C797DBFBE";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("82B6C9C16399AB2272669586677DCB3473", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "84B6C076BAC6D47D";
		ozmmsc.serviceprovider = "917E9B78BBC1C7C2";
		ozmmsc.URL = "A5C5C27993878ACAB7BE83C236A3A5788375B186BAB081CAB3CE7FC2B7C0CE87C6BECB";
		ozmmsc.wapgw = "728E853B8F91938F7F8589803D6A6D";
		ozmmsc.gprsapn = "AEC2C53BD189C3927CB3BE";
		ozmmsc.gprslogin = "B17EBB78BBC1C7C2";
		ozmmsc.gprspass = "B1BE";
		mmscList.Add("82B6C9C16399AB22637566A874A2C464B3AFBA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "86B8C278BCC8D6";
		ozmmsc.serviceprovider = "95C2B46CC1C9CBC46C9189";
		ozmmsc.URL = "A7C7C47B95898C907F868587396A6C464D3AC1BFCAC3C0BEC4D13AC5C1C1";
		ozmmsc.wapgw = "6D8386368887918A797C8D7B38666C";
		ozmmsc.gprsapn = "A1C6B276CC85D0CBADABBABC769A63797E";
		ozmmsc.gprslogin = "B5C2B46CC1C9CBC4";
		ozmmsc.gprspass = "ABBCC670";
		mmscList.Add("82B6C9C16399AB2272669CC3ABB6BB71B8A8754676", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7EB5B770B5C1BA";
		ozmmsc.serviceprovider = "79B5B765";
		ozmmsc.URL = "A0C0BD748E8285C5B2B9B377659A9F72436AB082";
		ozmmsc.wapgw = "6E837F388A898D8C7B7D867D3A6769";
		ozmmsc.gprsapn = "ABBFC238BBC2CABF79B2BF";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81BAC5C063999622726687BDB5B6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "80B7B972B7C3BC7A";
		ozmmsc.serviceprovider = "7BC0B867C9";
		ozmmsc.URL = "A2C2BF76908487C7B4BB80BE75A198857834AFBE8D807F847D88";
		ozmmsc.wapgw = "69857E3285888C8675788577346464";
		ozmmsc.gprsapn = "A5B1AD6DB5C3BFCBB9AB";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81BAC5C06399962263756695B9C2B675", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DB4B66FB4C0B9";
		ozmmsc.serviceprovider = "7B9989";
		ozmmsc.URL = "9FBFBC738D8184C4B1B8B276679E91767D71B2B3BEA97AB7B1";
		ozmmsc.wapgw = "677C78318382868574758076336062";
		ozmmsc.gprsapn = "A4B8BB";
		ozmmsc.gprslogin = "9BB9A9";
		ozmmsc.gprspass = "A4B8BB";
		mmscList.Add("81BAC5C06399962272668AA288", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "82B9BB74B9C5BE";
		ozmmsc.serviceprovider = "809E8E";
		ozmmsc.URL = "A4C4C178928689C9B6BDB78740656547";
		ozmmsc.wapgw = "6A847D3487868B8878818279376765";
		ozmmsc.gprsapn = "A7BBBE";
		ozmmsc.gprslogin = "A9BDC0";
		ozmmsc.gprspass = "A9BDC0";
		mmscList.Add("81BAC5C06399962272668AA288757D787C6C", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FB6B871B6C2BB";
		ozmmsc.serviceprovider = "7EB9B378B6";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA7FAF719BA573446BB1";
		ozmmsc.wapgw = "6F8281378A8E8C8B7A7F867C396B6D";
		ozmmsc.gprsapn = "AABEC1";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81BAC5C06399962272668BC0B0C8B6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "83BABC75BAC6BF";
		ozmmsc.serviceprovider = "84C06E56C8BAC4C9AF";
		ozmmsc.URL = "A5C5C27993878ACAB7BEB87C70A5A3857C72B8BD84B1BB";
		ozmmsc.wapgw = "7186823B8D8C908F7E7F8A803D6B6B";
		ozmmsc.gprsapn = "AEC2C53BC4CBCCD0B0B8C5B73BA0A3";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81BAC5C06399962272668DC367A2C464B3AFBA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7EB5B770B5C1BA";
		ozmmsc.serviceprovider = "85A09F37";
		ozmmsc.URL = "A0C0BD748E8285C5B2B97EB678A7643F7B6D";
		ozmmsc.wapgw = "6E818036898D8B8A797E857B386A6E";
		ozmmsc.gprsapn = "A9BDC036C5CBD08F77B0BD";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81BAC5C063999622726693A89D88", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "84BBBD76BBC7C0";
		ozmmsc.serviceprovider = "91B3C478BBC5BDC6BFB5";
		ozmmsc.URL = "A6C6C37A94888BCBB8BF84C26BACA578876BB5CDC07AB9C189953A87857C";
		ozmmsc.wapgw = "6C867F36898B8C8A797A887B396E6C";
		ozmmsc.gprsapn = "A9BDC036CBB8CFCAAAB6B5B57C9E637B82";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81BAC5C063999622726699B5BCC3B66EABABC96B", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "80B7B972B7C3BC";
		ozmmsc.serviceprovider = "8DBDB96BC8B6";
		ozmmsc.URL = "A2C2BF76908487C7B4BB80BE75A198857834AFBE8D807F847D88";
		ozmmsc.wapgw = "69857E3285888C8675788577346464";
		ozmmsc.gprsapn = "AFADB932C7C2C4BDB7A77EB769A5";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81BAC5C063999622726699C3B5BAC763", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "86BDBF78BDC9C2";
		ozmmsc.serviceprovider = "94B9BD717CA1C7CEB9AFC6B5";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC186C47BA79E8B7E3ABDC0CD888D8A81913B";
		ozmmsc.wapgw = "6A867F3386898D8776798678356565";
		ozmmsc.gprsapn = "ADB2B66ABBBDC5C5A7B5B5";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81BAC5C06399962272669AB9B3BA7548B3B1C163B2AB", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FB6B871B6C2BB";
		ozmmsc.serviceprovider = "8DB2B66EB6";
		ozmmsc.URL = "A1C1BE758F8386C6B3BAB4843D626244";
		ozmmsc.wapgw = "6A847D3487868B8878818279376765";
		ozmmsc.gprsapn = "A7BBBE";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81BAC5C06399962272669AB9B3BEB6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DBDA971B6B7";
		ozmmsc.serviceprovider = "79BABD7CBAC7BACA6499B4B468939F7D";
		ozmmsc.URL = "9FBFBC738D8184C4B1B87DAA72A5A9778968B9C6B5B1B1B4B7C331B6BE75C2BFC67AC9B2B8687F74";
		ozmmsc.wapgw = "6A847D3488858988787B897936646A";
		ozmmsc.gprsapn = "A7BBBE68C5CAD1C1BBADBE7969A2A0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81C3B8C2659052316388B5C9C0BCCA67BD63A967B0ACAABF6F", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// Except for country and serviceprovider, every field here repeats the twenty-fourth
		// record exactly: URL, wapgw, gprsapn, and login and password strings that are equal to
		// each other. Keeping these copies in step is a manual job, because nothing links them.
		ozmmsc.country = "87C7B37BC0C17F";
		ozmmsc.serviceprovider = "83C7B776D7C47FAEBDB1C2BE72";
		ozmmsc.URL = "A9C9C67D978B8ECEBBC287C17F9BA881833BB6CE";
		ozmmsc.wapgw = "6F8B81388B8F948C7B7D867D3C6767";
		ozmmsc.gprsapn = "ADC4B078C1BE8ABFAEC0BB";
		ozmmsc.gprslogin = "B0C7B37BC4C1";
		ozmmsc.gprspass = "B0C7B37BC4C1";
		mmscList.Add("81C3B8C265905222726688C6ACBECF6A6A90C464ADB3AC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "81C1AD75BABB";
		ozmmsc.serviceprovider = "7EBEBE70C6C2C2CE";
		ozmmsc.URL = "A3C3C077918588C8B5BCB6BB799DA380817A";
		ozmmsc.wapgw = "6C817D36898B8D8A7A7F8A7B38656B";
		ozmmsc.gprsapn = "A9BDC06BC7C9C3CBB5B3C7";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81C3B8C2659052316389B5C6B0C4C16BBD", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "80C0AC74B9BA";
		ozmmsc.serviceprovider = "7EB3AD6FCABAC4";
		ozmmsc.URL = "A2C2BF76908487C7B4BBB6B0689CA77883";
		ozmmsc.wapgw = "6B807C35888A8C89797E897A376467";
		ozmmsc.gprsapn = "A8BCBF6BBCB8C2CFADB5";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81C3B8C265905231638AABB6B0C9BA6E", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// This record shares wapgw and gprsapn with the previous one but has its own URL and
		// credentials, so records that match on some fields can still differ on others.
		ozmmsc.country = "83C3AF77BCBD7B";
		ozmmsc.serviceprovider = "8A876E56C8BAC4C9AF";
		ozmmsc.URL = "A5C5C27993878ACAB7BE83BD7B97A47D7F37B2CA";
		ozmmsc.wapgw = "6F8B81388B8F948C7B7D867D3C6767";
		ozmmsc.gprsapn = "ADC4B078C1BE8ABFAEC0BB";
		ozmmsc.gprslogin = "ACC3AF77C0BD";
		ozmmsc.gprspass = "ACC3AF77C0BD";
		mmscList.Add("81C3B8C2659052227266938A67A2C464B3AFBA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "84C4B078BDBE";
		ozmmsc.serviceprovider = "8CB7C4707AA6CBC0B4B8BB";
		ozmmsc.URL = "A6C6C37A94888BCBB8BFC4B47F9D";
		ozmmsc.wapgw = "687D793285878986767B8677346162";
		ozmmsc.gprsapn = "A5B9BC72B9C8BC";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81C3B8C2659052316394ABC9AD75A271ACACC167", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "83C3AF77BCBD";
		ozmmsc.serviceprovider = "8BA39829A6C7BDC6B6B0";
		ozmmsc.URL = "A5C5C27993878ACAB7BEC3C073";
		ozmmsc.wapgw = "68847A3184888D8574778076336065";
		ozmmsc.gprsapn = "A4B8BB71C5BC";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81C3B8C2659052316394989E67A2C464B3AFBA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FBFAB73B8B9";
		ozmmsc.serviceprovider = "88BFAB73BCB9";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA7FB97793A0797B33AEC681";
		ozmmsc.wapgw = "708C82398C90958D7C7E877E3D6868";
		ozmmsc.gprsapn = "AEC5B179C2BF8BC0AFC1BC";
		ozmmsc.gprslogin = "A8BFAB73BCB9";
		ozmmsc.gprspass = "A8BFAB73BCB9";
		mmscList.Add("81C3B8C2659052316395B8B5B5BCBA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7CBCA870B5B6";
		ozmmsc.serviceprovider = "899099";
		ozmmsc.URL = "9EBEBB728C8083C3B0B77F";
		ozmmsc.wapgw = "7186823B8E91908F7E7F89803D6A6B";
		ozmmsc.gprsapn = "AEC2C580C3CE";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81C3B8C26590523163998CA6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7EBEAA72B7B8";
		ozmmsc.serviceprovider = "8C91954986";
		ozmmsc.URL = "A0C0BD748E8285C5B2B97EB876929F787A32ADC5";
		ozmmsc.wapgw = "6F8B81388B8F948C7B7D867D3B6767";
		ozmmsc.gprsapn = "ADB8BD6FD187C2D0";
		ozmmsc.gprslogin = "A7BEAA72BBB8";
		ozmmsc.gprspass = "A7BEAA72BBB8";
		mmscList.Add("81C3B8C265905231639A8BA08C87", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DBDA971B6B7";
		ozmmsc.serviceprovider = "8CB9B179B8C4C8B8B0659CB765999C75";
		ozmmsc.URL = "9FBFBC738D8184CEA5B57DBF789D5E7686";
		ozmmsc.wapgw = "6B857E3589868A89797B8C7A396669";
		ozmmsc.gprsapn = "A8BCBF69C6CBD2C2BCAEBF7A6AA3A1";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81C3B8C265905231639BB4BDBDBAC775ABAF754FB3A9B0BC67", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "82C2AE76BBBC";
		ozmmsc.serviceprovider = "91BEB67EBDC9CDBDB56AA1BC6A9EA17A";
		ozmmsc.URL = "A4C4C178928689C9B6BD82AF77AAAE7C8E6DBECBBAB6B6B9BCC836BBC37AC7C4CB7FCEB7BD6D8479";
		ozmmsc.wapgw = "6A847D3488858988787A8B79386568";
		ozmmsc.gprsapn = "A7BBBE68C5CAD1C1BBADBE7969A2A0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81C3B8C265905231639BB4BDBDBAC775ABAF754FB3A9B0BC67746FC8837D", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// wapgw and gprsapn here again match the group above. login and password are equal to each
		// other, as in the other records of that group.
		ozmmsc.country = "86C6B27ABFC0";
		ozmmsc.serviceprovider = "96BDC373C5C97EADBCB0C1BD71";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC186C07E9AA780823AB5CD";
		ozmmsc.wapgw = "6F8B81388B8F948C7B7D867D3C6767";
		ozmmsc.gprsapn = "ADC4B078C1BE8ABFAEC0BB";
		ozmmsc.gprslogin = "AFC6B27AC3C0";
		ozmmsc.gprspass = "AFC6B27AC3C0";
		mmscList.Add("81C3B8C265905231639CAFC6AEBEC32297B2B76BB0AC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7EB5B96FC1CCC7";
		ozmmsc.serviceprovider = "89BFAF71CBCBBBCE";
		ozmmsc.URL = "A4C4C178928689C9B6BDB77B75A4977E8C7CACC983ACB6";
		ozmmsc.wapgw = "7386843B8D92948F7E858C803E6E6D";
		ozmmsc.gprsapn = "AEC2C53BBFC1";
		ozmmsc.gprslogin = "A9BFAF71CBCBBBCE";
		ozmmsc.gprspass = "";
		mmscList.Add("7DB6C3BB6BA09F22726693C3A9BEC876ABB5", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FB6BA70C2CDC8";
		ozmmsc.serviceprovider = "8DC3BD81C2C5D0D06A";
		ozmmsc.URL = "A5C5C27993878ACAB7BEB87C79A8A58E8376C1CB84ADB786BBC97C";
		ozmmsc.wapgw = "697E7A3385898C8776788578356967";
		ozmmsc.gprsapn = "9EC3AF73C982C7CBB5BFBAB77AA560747B";
		ozmmsc.gprslogin = "AABEC1";
		ozmmsc.gprspass = "AABEC1";
		mmscList.Add("7DB6C3BB6BA09F22726696C6B6CDBE6FBFB675", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87BCBC7CB6CD";
		ozmmsc.serviceprovider = "87B2BE48C4C1";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA80";
		ozmmsc.wapgw = "7386843B8E92988F7E858F803D6A6E";
		ozmmsc.gprsapn = "AEC2C53BCBC1D3C4BDBC87C07C";
		ozmmsc.gprslogin = "A6BABD";
		ozmmsc.gprspass = "A7B2BE68C4C1";
		mmscList.Add("89C0C9CB63A452316394ABC88AC4C2", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CC1C181BBD2";
		ozmmsc.serviceprovider = "8CB7C34DC9C6";
		ozmmsc.URL = "A6C6C37A94888BCBB8BF85";
		ozmmsc.wapgw = "728E853B8F8C988F7F828D803E6D6D";
		ozmmsc.gprsapn = "AEC2C53BCBC1D3C4BDBC87C07C";
		ozmmsc.gprslogin = "ABBFC2";
		ozmmsc.gprspass = "ACB7C36DC9C6";
		mmscList.Add("89C0C9CB63A452316394ABC88AC4C22272B9872B", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8FC4C484BED5";
		ozmmsc.serviceprovider = "9588723A7DB0C4CDB3C3C8C2769B";
		ozmmsc.URL = "A9C9C67D978B8ECEBBC2BC81";
		ozmmsc.wapgw = "6781793082828A84747B8075326065";
		ozmmsc.gprsapn = "ADC1BE30C6B6C0BBB7B3BEB0635D9D7E";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("89C0C9CB63A45231639A79747475A967B6A8C971B4B0A8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "86BBBB7BB5CC";
		ozmmsc.serviceprovider = "8CB1B56986";
		ozmmsc.URL = "A0C0BD748E8285C5B2B9B37778969D764732B5C2";
		ozmmsc.wapgw = "6F8B82388A8A8E8C7B80867D3A686B";
		ozmmsc.gprsapn = "ABBFC238CEBEC8C37D7AC4BE";
		ozmmsc.gprslogin = "AFADB9";
		ozmmsc.gprspass = "AFADB9";
		mmscList.Add("89C0C9CB63A45231639AABC0AC87", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EC3C383BDD4";
		ozmmsc.serviceprovider = "94B9BD71CACAD0809ABDBABA78";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC1BB80";
		ozmmsc.wapgw = "667B77308282848473757E75326060";
		ozmmsc.gprsapn = "A3B7BA";
		ozmmsc.gprslogin = "B3C8B5";
		ozmmsc.gprspass = "ADC1C4";
		mmscList.Add("89C0C9CB63A45231639AABC0ACC3C4746A90C464ADB3", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87BCBC7CB6CD";
		ozmmsc.serviceprovider = "8DB2B66AC3C3C97993B6B3B371";
		ozmmsc.URL = "A1C1BE758F8386C6B3BAB479";
		ozmmsc.wapgw = "667B77308282848473757E75326060";
		ozmmsc.gprsapn = "A3B7BA";
		ozmmsc.gprslogin = "8CC1AE";
		ozmmsc.gprspass = "A6BABD";
		mmscList.Add("89C0C9CB63A45231639AABC0ACC3C4746A90C464ADB36778788670", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88BDBD7DB7CE";
		ozmmsc.serviceprovider = "90B3B97ABBC1C7";
		ozmmsc.URL = "A2C2BF76908487C7B4BBB57A";
		// This wapgw string is noticeably shorter than the thirty characters most wapgw values
		// use. The method places no length rule on any field, so a shorter value is stored as is.
		ozmmsc.wapgw = "677A7533827F858671757F";
		ozmmsc.gprsapn = "A3B7BA";
		ozmmsc.gprslogin = "ADC2AF";
		ozmmsc.gprspass = "6B807E3A";
		mmscList.Add("89C0C9CB63A45231639CABC2BBBAC171", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DC2C282BCD3";
		ozmmsc.serviceprovider = "95B8BE7FC0C6CC7F9AB0C6BD";
		ozmmsc.URL = "A7C7C47B95898CCCB9C086";
		ozmmsc.wapgw = "728E853B8F8C988F7F828D803E6D6D";
		ozmmsc.gprsapn = "AEC2C53BCBC1D3C4BDBC87C07C";
		ozmmsc.gprslogin = "ACC0C3";
		ozmmsc.gprspass = "ADB8C46ECAC7";
		mmscList.Add("89C0C9CB63A45231639CABC2BBBAC1716A91B871B1", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8AB5C170BDC9C6BDB7AEC7";
		ozmmsc.serviceprovider = "7DBCB977";
		ozmmsc.URL = "A4C4C178928689C9B978C1BC6A9E9A814773BBC584B7BEC9B0";
		ozmmsc.wapgw = "677C78318383858575757F76336260";
		ozmmsc.gprsapn = "A7BABA77B4BEC2C4B173BDB4";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("89B6CBBC679D9E63B1AAB9747675966EB6B2", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "84AFBB6AB7C3C0B7B1A8C1";
		ozmmsc.serviceprovider = "819A95229FC0B6BFAFA9";
		ozmmsc.URL = "9EBEBB728C8083C3B372BBB66498947B416DB5BF7EB1B8C3AA";
		ozmmsc.wapgw = "677C78318383858575757F76336260";
		ozmmsc.gprsapn = "A7BABA77B4BEC2C4B173BDB4";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("89B6CBBC679D9E63B1AAB9747675A0529863A271A6B0B3B5", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87B2BE6DBAC6C3BAB4ABC4";
		ozmmsc.serviceprovider = "85B2AC66C7B577A6B5A9BAB66A";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA";
		ozmmsc.wapgw = "718D843A8D8C918E7F7E887F3D726E";
		ozmmsc.gprsapn = "ADC9BD80C5C8C3C4B6AF86BD719B9A8B7E3ABDC7";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("89B6CBBC679D9E63B1AAB9747675A167ACA4C7636494B6B26BC0AC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CB7C372BFCBC8BFB9B0C9";
		ozmmsc.serviceprovider = "8DC4B078C1BE";
		ozmmsc.URL = "A6C6C37A94888BCBB8BF84BE7C98A57E8038BBC59184838881";
		ozmmsc.wapgw = "677C783185878585767A8476346863";
		ozmmsc.gprsapn = "A4B8BB";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("89B6CBBC679D9E63B1AAB9747675A474ABB1BC67", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8AB5C170BDC9C6BDB7AEC7";
		ozmmsc.serviceprovider = "ADB9B073";
		ozmmsc.URL = "A4C4C178928689C9BEB6C8B6759A997E7A36BCC0B8B57FC4B9";
		ozmmsc.wapgw = "68847B318483888576757F76346965";
		ozmmsc.gprsapn = "84C0B477BCBFBABBADA67DB96C939B3E826F";
		ozmmsc.gprslogin = "B1C3B27AC6B8C7C1";
		ozmmsc.gprspass = "ACB1C07BCFC6CCC0";
		mmscList.Add("89B6CBBC679D9E63B1AAB9747675C66BADAE", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EB9C574C1CDCAC1BBB2CB";
		ozmmsc.serviceprovider = "94819E7BBEC4CAC5";
		ozmmsc.URL = "A8C8C57C968A8DD47ABBC7B375A59E868A7F";
		ozmmsc.wapgw = "6C817D3688888A8A797B847B386666";
		ozmmsc.gprsapn = "A9BDC0";
		ozmmsc.gprslogin = "B4C1C06EC5C7C3CDBAC1";
		ozmmsc.gprspass = "B4C1C06EC5C7C3CDBAC1";
		mmscList.Add("89B6CBBC679D9E63B1AAB9747675A92F97B2B76BB0AC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CB7C372BFCBC8BFB9B0C9";
		ozmmsc.serviceprovider = "92B7BB6F8C79";
		ozmmsc.URL = "A6C6C37A94888BCBB8BFB97D7E9CA37C4D38BBC5";
		// Another shorter wapgw value, stored exactly like the others; any length assumption about
		// wapgw would not hold for every record in the table.
		ozmmsc.wapgw = "6F8B82388B8B8A927B7A8C83";
		ozmmsc.gprsapn = "A7C0C36FCCC7C1D279C0BBBB6F69658587";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("89B6CBBC679D9E63B1AAB9747675A967B6A88722", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DB8C473C0CCC9C0BAB1CA";
		ozmmsc.serviceprovider = "93B8BC71CACCD1";
		ozmmsc.URL = "A7C7C47B95898CCCB9C0";
		ozmmsc.wapgw = "718D843A8D8C918E7F7E887F3D726E";
		ozmmsc.gprsapn = "89C2C571CEC9C3D4";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("89B6CBBC679D9E63B1AAB9747675A967B6A9C474B8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EB9C574C1CDCAC1BBB2CB";
		ozmmsc.serviceprovider = "96C3B56DC2CACCC5";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC1BB7F79A6AC47937BB3BCBFBDC3BF7FCD78";
		ozmmsc.wapgw = "6A867C33868A8F87787C8278366762";
		ozmmsc.gprsapn = "A5B6C06A83CAC6BDA7ADC0B86A60958183";
		ozmmsc.gprslogin = "B6C3B56DC2CACCC5";
		ozmmsc.gprspass = "B6C3B56DC2CACCC5";
		mmscList.Add("89B6CBBC679D9E63B1AAB9747675AB71AEA4BB71B2AC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// This record reuses the previous record's wapgw and gprsapn and has its own country,
		// serviceprovider and URL. As in the other such groups, the shared values are copied into
		// each block.
		ozmmsc.country = "87B2BE6DBAC6C3BAB4ABC4";
		ozmmsc.serviceprovider = "8FBCAE66BBC3C5BE";
		ozmmsc.URL = "A1C1BE758F8386C6B3BAB478729FA5408C74ACB5B8B6BCB878C671";
		ozmmsc.wapgw = "6A867C33868A8F87787C8278366762";
		ozmmsc.gprsapn = "A5B6C06A83CAC6BDA7ADC0B86A60958183";
		ozmmsc.gprslogin = "AFBCAE66BBC3C5BE";
		ozmmsc.gprspass = "AFBCAE66BBC3C5BE";
		mmscList.Add("89B6CBBC679D9E63B1AAB9747675AB71AEA4BB71B2AC6778788670", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7BB0B670B4C4C0";
		ozmmsc.serviceprovider = "7A8D8A";
		ozmmsc.URL = "9FBFBC738D8184C4B1B87DBB729E9F76837174B6BB";
		ozmmsc.wapgw = "718482398B92958D7C838B7E3B6870";
		ozmmsc.gprsapn = "B2C2BE7AC1C9CB";
		ozmmsc.gprslogin = "AABAB672B9C1C3";
		ozmmsc.gprspass = "AABAB672B9C1C3";
		mmscList.Add("7FB6C5C1639D9D227266899689", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FB4BA74B8C8C4";
		ozmmsc.serviceprovider = "7FB4AE70CBBBC5";
		ozmmsc.URL = "A3C3C0779185888C817B817D3D6C62464C387887857D8A8D7C8A39";
		ozmmsc.wapgw = "6A867E33868C8987787C8278356367";
		ozmmsc.gprsapn = "A6BABD";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7FB6C5C1639D9D2272668AB9A9BEC967B6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FB4BA74B8C8C4";
		ozmmsc.serviceprovider = "8EBEBA76BDC5C7";
		ozmmsc.URL = "A3C3C077918588C8B5BC81BF76A2A37A877578BABF";
		ozmmsc.wapgw = "718482398B92958D7C838B7E3B6870";
		ozmmsc.gprsapn = "B2C2BE7AC1C9CB";
		ozmmsc.gprslogin = "AEBEBA76BDC5C7";
		ozmmsc.gprspass = "AEBEBA76BDC5C7";
		mmscList.Add("7FB6C5C1639D9D22726699C3B5C4BB71B8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "81B6BC76BACAC6";
		ozmmsc.serviceprovider = "91959129A6C7BDC6B6";
		ozmmsc.URL = "A5C5C27993878A8E837D837F3F6E64484E3A7A89877F8C8F7E8C3B";
		ozmmsc.wapgw = "6A867E33868C8987787C8278356367";
		ozmmsc.gprsapn = "A6BABD";
		ozmmsc.gprslogin = "B1B5B1";
		ozmmsc.gprspass = "B4B2BE7DBDBB";
		mmscList.Add("7FB6C5C1639D9D2272669A988A75A271ACACC1", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DB2B872B6C6C2";
		ozmmsc.serviceprovider = "8DB2B66A87";
		ozmmsc.URL = "A1C1BE758F8386C6B3BAB47879979E774833ACBF";
		ozmmsc.wapgw = "6F8B82388A8A8E8C7B80867D3A6C6B";
		ozmmsc.gprsapn = "A7C0C36FCCC7C1D279C0BBBB6F69657B86";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7FB6C5C1639D9D2272669AB9B3BA87", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DB2B872B6C6C2";
		ozmmsc.serviceprovider = "8DB2B66EB6";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA7FBE6A9E9B734469B3";
		ozmmsc.wapgw = "6E8A81378B88948B7B7E897C3A6967";
		ozmmsc.gprsapn = "B4C8C537C2C6CFC2BCB9BAC237A3AA7B8672AD86BAB6";
		ozmmsc.gprslogin = "ADB2B66EB6C1C4CC";
		ozmmsc.gprspass = "6A7D7B35";
		mmscList.Add("7FB6C5C1639D9D2272669AB9B3BEB6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FB4BA74B8C8C4";
		ozmmsc.serviceprovider = "8FB4B874C6C8BE";
		ozmmsc.URL = "A3C3C0779185888C817B817D3D6C62464C387887857D8A8D7C8A39";
		ozmmsc.wapgw = "6A867E33868C8987787C8278356367";
		ozmmsc.gprsapn = "A6BABD";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7FB6C5C1639D9D2272669AB9B3C2C474AF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// The gprsapn here is one of the longer values in the table, and login and password are
		// both empty; an entry can have a long access value and still no credentials.
		ozmmsc.country = "93CBB670C1C9";
		ozmmsc.serviceprovider = "83B5BE7CD1D57EADBCB0C1BD71";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC1";
		ozmmsc.wapgw = "718B833A8C8E8E8E7F838B7F3E6D6A";
		ozmmsc.gprsapn = "B3B9C382C5BEC3D37BB1B9BE7CAEB3868C6EB8C7BE7CC8BF";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EC8BCB8679952316389A7C1B7CACF2297B2B76BB0AC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CC4AF69BAC2";
		ozmmsc.serviceprovider = "7CBCB77BBEC5";
		ozmmsc.URL = "A1C1BE758F8386";
		ozmmsc.wapgw = "6E847E378B8C8F8B7C7B877C396966";
		ozmmsc.gprsapn = "AABEC137CCCFC4CDB8B0C97C7C9B";
		ozmmsc.gprslogin = "B0AEBA";
		ozmmsc.gprspass = "B0AEBA";
		mmscList.Add("8EC8BCB8679952316389B5C1BDBEC6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CC4AF69BAC2";
		ozmmsc.serviceprovider = "7DB7BF6EB8B9";
		ozmmsc.URL = "A1C1BE758F8386C6B3BAB479";
		ozmmsc.wapgw = "667B77308282848473757E75326060";
		ozmmsc.gprsapn = "A3B7BA30B6BBC9BFA6A97CBA67";
		ozmmsc.gprslogin = "9DB7";
		ozmmsc.gprspass = "9DB7";
		mmscList.Add("8EC8BCB867995231638AB0C9B0B8BA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DC5B06ABBC3";
		ozmmsc.serviceprovider = "82AFB76BB8C4C8";
		ozmmsc.URL = "A2C2BF76908487C7B4BBC57A";
		ozmmsc.wapgw = "67837A3084818D8474778275336261";
		ozmmsc.gprsapn = "A3B7BA30C6B6C0BFA472C1AC";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EC8BCB867995231638EA7C0ACB7C472", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EC6B16BBCC4";
		ozmmsc.serviceprovider = "89B4C357BFC5C7C0";
		ozmmsc.URL = "A3C3C077918588C8B5BC";
		ozmmsc.wapgw = "718B833A8C8E8E8E7F838B7F3E6D6A";
		ozmmsc.gprsapn = "B3B9C382C5BEC3D37BBCBDC87CA1A887823AC2C0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EC8BCB8679952316394ABCB97BDC470AF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "93CBB670C1C97E";
		ozmmsc.serviceprovider = "93C4C375CAC27EADBCB0C1BD";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC186C47CABA2878479BEBDC2BA83CDB6";
		ozmmsc.wapgw = "697C7B31838A8D85757D8376336367";
		ozmmsc.gprsapn = "A4B8BB31C6C2C7C0B2ACBCB765999C3E8768";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EC8BCB867995222726699C4B9BEC3696A90C464ADB3", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "91C9B46EBFC7";
		ozmmsc.serviceprovider = "92B7BB6F8C9CCBCBC1B5C7";
		ozmmsc.URL = "A6C6C37A94888BCBB8BFB97D7E9CA37C4D38C0BE";
		ozmmsc.wapgw = "6F857F388C8D908C7D7C887D3A6A67";
		ozmmsc.gprsapn = "ABBFC238CDD0C5CEB9B1CA7D7D9C";
		ozmmsc.gprslogin = "B5B3BF";
		ozmmsc.gprspass = "B5B3BF";
		mmscList.Add("8EC8BCB867995231639AABC0AC879871B7B9BE73", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DC5B06ABBC3";
		ozmmsc.serviceprovider = "8EB3B76BC4C4CA";
		ozmmsc.URL = "A2C2BF76908487C7B4BB";
		ozmmsc.wapgw = "718B833A8C8E8E8E7F838B7F3E6D6A";
		ozmmsc.gprsapn = "B3B9C382C5BEC3D37BC2BDBD71A7A88B4B7FB4";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EC8BCB867995231639AABC0ACC3C474", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8BC3AE68B9C1";
		ozmmsc.serviceprovider = "8CB1B56DB5";
		ozmmsc.URL = "A0C0BD748E8285C5B2B9C378";
		ozmmsc.wapgw = "67837A3084818D8474778275336261";
		ozmmsc.gprsapn = "A3B7BA30C6B6C0BFA472C1AC";
		ozmmsc.gprslogin = "A5B9BC";
		ozmmsc.gprspass = "ACB1B56DB5";
		mmscList.Add("8EC8BCB867995231639AABC0B0B6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DC5B06ABBC3";
		ozmmsc.serviceprovider = "90B3B97ABBC1C7";
		ozmmsc.URL = "A2C2BF76908487C7B4BBC57A";
		ozmmsc.wapgw = "67837A3084818D8474778275336261";
		ozmmsc.gprsapn = "ACAFB576B7BDC3C3B0B77CBB679B98704175AA";
		ozmmsc.gprslogin = "A7BBBE";
		ozmmsc.gprspass = "AEB3B76FB7";
		mmscList.Add("8EC8BCB867995231639CABC2BBBAC171", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8FBCBC7EBDC5C3BD";
		ozmmsc.serviceprovider = "80B5AF71CCBCC6";
		ozmmsc.URL = "A4C4C178928689C9B6BD82BA77979E897E7479CABE79C4BBBFD174BAC5BE89C4C5C3";
		ozmmsc.wapgw = "7285843A8E8D978E7F82917F3C6D69";
		ozmmsc.gprsapn = "A4B9B375C9C8D18EC0B7";
		ozmmsc.gprslogin = "A0B5AF71CCBCC6";
		ozmmsc.gprspass = "A5BEC16DCAC5BFD0";
		mmscList.Add("8EBDC6CA67999B6363756698ACB7BE76AFAF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "94C1C183C2CAC8C2";
		ozmmsc.serviceprovider = "85BAB476D1C1CB";
		ozmmsc.URL = "A9C9C67D978B8ECEBBC287BF7C9CA38E83797ECFC37EC9C0C4D679BFCAC38EC9CAC8";
		ozmmsc.wapgw = "7285843A8E8D978E7F82917F3C6D69";
		ozmmsc.gprsapn = "A4B9B375C9C8D18EC0B7";
		ozmmsc.gprslogin = "A5BAB476D1C1CB";
		ozmmsc.gprspass = "AAC3C672CFCAC4D5";
		mmscList.Add("8EBDC6CA67999B6363756698ACB7BE76AFAF752ABA7970", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "91BEBE80BFC7C5BF";
		ozmmsc.serviceprovider = "A7CCB877C9BBC5CA6B";
		ozmmsc.URL = "A6C6C37A94888BCBB8BF84BC7999A08B80767BCCC07BC6BDC1D376BCC7C08BC6C7C5";
		ozmmsc.wapgw = "7285843A8E8D978E7F82917F3C6D69";
		ozmmsc.gprsapn = "ADC1C43AC5D5C7CDBCB0C1BD";
		ozmmsc.gprslogin = "A7CCB877C9BBC5CA";
		ozmmsc.gprspass = "A7CCB877C9BBC5CA";
		mmscList.Add("8EBDC6CA67999B63637566BDC1BEC271ACACC122", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8FBCBC7EBDC5C3BD";
		ozmmsc.serviceprovider = "89BFAF71CCBCC6";
		ozmmsc.URL = "A4C4C178928689C9B6BD82BA77979E897E7479CABE79C4BBBFD174BAC5BE89C4C5C3";
		ozmmsc.wapgw = "7285843A8E8D978E7F82917F3C6D69";
		ozmmsc.gprsapn = "ADC1C43AC9CAC0C9C1B3C47F7FA2";
		ozmmsc.gprslogin = "A9BFAF71CCBCC6";
		ozmmsc.gprspass = "A5BEC16DCAC5BFD0";
		mmscList.Add("8EBDC6CA67999B63637566A1B6B7BE76AFAF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "90BDBD7FBEC6C4BE";
		ozmmsc.serviceprovider = "90BA7C76C8BAC4C9";
		ozmmsc.URL = "A5C5C27993878ACAB7AE";
		ozmmsc.wapgw = "708C813A8C94938E7F808C7F3C6D6F";
		ozmmsc.gprsapn = "ADC1C43ACFC4CBCFAFB7C47F7FA2";
		ozmmsc.gprslogin = "B0BABB78BBC1C7";
		ozmmsc.gprspass = "A6BFC26ECBC6C0D1";
		mmscList.Add("8EBDC6CA67999B63637566A7B083C271ACACC1", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "83C6C06DD0C4BF80";
		ozmmsc.serviceprovider = "94819E7BBEC4CAC56D96AA";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC186C539A6A87B8678B489C1C084CDB6D182C5BAC3D18AC9C1CE";
		ozmmsc.wapgw = "7186823B8D8D918F7E7F89803D6A6E";
		ozmmsc.gprsapn = "AEC2C53BC5D0C6D1C0C2";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7EC3C6B576949322637566A874A2C464B3AFBA228C99", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DC0BA67CABEB9";
		ozmmsc.serviceprovider = "90979B74BBC9";
		ozmmsc.URL = "A2C2BF76908487C7B4BB80C16FA3A1788B34B1C782BBB4C6C1C56BC7C278C5C2C9";
		ozmmsc.wapgw = "718482398B938E8D7C86907E3B7169";
		ozmmsc.gprsapn = "ACC0C339D1C3CDCDB1C185B87D";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7EC3C6B57694932272669C9D97C3BA76", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// This key is much longer than most of the keys near it, and its closing part matches the
		// closing part of the key in the next block. Keys that share long stretches must still
		// differ somewhere if mmscList rejects duplicates.
		ozmmsc.country = "7EC9B16ABF76ABC0B8BEB5B87097";
		ozmmsc.serviceprovider = "8A816C2F9CCBCBCABCAEBF75";
		ozmmsc.URL = "A3C3C077918588C8B5BC81BB39959788817DAF84B7C38A8D7C8A39";
		ozmmsc.wapgw = "6A837A3387858F87777D817837636A";
		ozmmsc.gprsapn = "A6BABD";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7ECBBCB76A4B8467B3BBA8C0B0B875316A9287226C8CBCC271C8ACBE7A", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7AC5AD66BB72A7BCB4BAB1B46C93";
		ozmmsc.serviceprovider = "8B789572B5BBC1BC";
		ozmmsc.URL = "9FBFBC738D8184C4B1B8";
		ozmmsc.wapgw = "7085813A8C8B8E8E7D7E887F3C6A69";
		ozmmsc.gprsapn = "ADC1C43AD088CBCFAFB7C4B63A9CB3";
		ozmmsc.gprslogin = "A4B8BB";
		ozmmsc.gprspass = "A4B8BB";
		mmscList.Add("7ECBBCB76A4B8467B3BBA8C0B0B875316A97824FB3A9B0BC67", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7AC5AD66BB72A7BCB4BAB1B46C93";
		ozmmsc.serviceprovider = "8DBAAC64B9C1C3BC";
		ozmmsc.URL = "9FBFBC738D8184C4B1B8";
		ozmmsc.wapgw = "7085813A8C8C8F8E7D7F887F3D6A6A";
		ozmmsc.gprsapn = "ADC1C4";
		ozmmsc.gprslogin = "A4B8BB";
		ozmmsc.gprspass = "A4B8BB";
		mmscList.Add("7ECBBCB76A4B8467B3BBA8C0B0B875316A99C466A5ADB6BE67", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7CC6BA77CAC7";
		ozmmsc.serviceprovider = "7ABFAF6AB7B5";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA7FAB779797747733ABC3BF75B1CC79C572C5B1";
		ozmmsc.wapgw = "6C867E3587888D8978828A7A376465";
		ozmmsc.gprsapn = "A8BCBF35B8C8BEC0AAAA81AF76A1627791";
		ozmmsc.gprslogin = "A6BABD";
		ozmmsc.gprspass = "A6BABD";
		mmscList.Add("7ECAC7C6779E52316387B8B9ACB7B6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DC7BB78CBC8";
		ozmmsc.serviceprovider = "7DC7BF67C3C4BAC3B3AD7FA1759794798674AE";
		ozmmsc.URL = "A2C2BF76908487C7B4BBB57969ACA7744569B8C281ABC8";
		ozmmsc.wapgw = "7386843B8D8F908F7E888F803E706B";
		ozmmsc.gprsapn = "A4CEC66ECACBC1CABAB4";
		ozmmsc.gprslogin = "AFC1B078";
		ozmmsc.gprspass = "AAAFBE79";
		mmscList.Add("7ECAC7C6779E52316389BFC8A8C2C464B3AFBA2F9AB6ABB168C3B5B7", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DC7BB78CBC8";
		ozmmsc.serviceprovider = "85999F499BA1A4";
		ozmmsc.URL = "A2C2BF76908487C7B4BB80BF7BA59E767C72B583B6B7BC82BFCB35C6B4BBCEC1BBC2C883B87387";
		ozmmsc.wapgw = "6B7E7C3387898987777D8A78376369";
		ozmmsc.gprsapn = "A6BABD";
		ozmmsc.gprslogin = "A7BBBE";
		ozmmsc.gprspass = "A7BBBE";
		mmscList.Add("7ECAC7C6779E5231639191A88A9AA14E", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "82C1B16CBABB79";
		ozmmsc.serviceprovider = "7E9E9F54A6AA9E";
		ozmmsc.URL = "A3C3C0779185888C817E817D3D6B624A4D357C88848388857C8C";
		ozmmsc.wapgw = "687D79328484868675778077346361";
		ozmmsc.gprsapn = "A5B9BC";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("82C3BCB965905222726689A39AA2A4568F", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "83C2B26DBBBC";
		ozmmsc.serviceprovider = "8D7DA16DC4BCBDCBB6";
		ozmmsc.URL = "A4C4C178928689C9B6BD82BA81A6637C8B";
		ozmmsc.wapgw = "6C887E35888C91897881837A386768";
		ozmmsc.gprsapn = "AC7CB974CA84C6D4B977BABE";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("82C3BCB965905231639773A8ACC1BA65B9B0", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "82C1B16CBABB";
		ozmmsc.serviceprovider = "91BEB068BDC5C7C0";
		ozmmsc.URL = "A3C3C077918588C8B5BC81C27698957A8775AF84BBBB";
		ozmmsc.wapgw = "7285843A8E8F978E7D7F917F3C6D72";
		ozmmsc.gprsapn = "ADC1C43AD2CAC2C1B3BDC6B63AA79E8D";
		ozmmsc.gprslogin = "B0C2B179";
		ozmmsc.gprspass = "ABB0BF7A";
		mmscList.Add("82C3BCB965905231639CB5B8A8BBC470AF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DBCAC67B5B6";
		ozmmsc.serviceprovider = "8A9394";
		ozmmsc.URL = "9EBEBB728C8083877C767C7838675D414332738A8473BEB5B9CB6EB4BFB883BEBFBD";
		ozmmsc.wapgw = "718D833A8D91968E7F7E887F3C6A6A";
		ozmmsc.gprsapn = "ADC2B6808ABD8BCFBBBAC1BF7167A08B";
		ozmmsc.gprslogin = "A3B7BA";
		ozmmsc.gprspass = "A3B7BA";
		mmscList.Add("82C3BCB965905231639A8FA1", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "86B9B363C0B5";
		ozmmsc.serviceprovider = "7B9C88";
		ozmmsc.URL = "9EBEBB728C8083C3B0B77CAC74905D7F7F31B8B6C1BAB7B5BBC831BCB8B8";
		ozmmsc.wapgw = "6E818036898C928A7A83887B386A6C";
		ozmmsc.gprsapn = "A1C2AE75C5CA";
		ozmmsc.gprslogin = "9BBCA86FBFC4";
		ozmmsc.gprspass = "9BBCA86FBFC4";
		mmscList.Add("8BC0C3B5708F5231638B9895", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88BBB565C2B7";
		ozmmsc.serviceprovider = "8091A2459C";
		ozmmsc.URL = "A0C0BD748E8285C5B2B97EB169AA92794374B382C4ABBFC8B5BC78C47CB4C3C6";
		ozmmsc.wapgw = "708382388B8E948C7C858A7D3A6C6E";
		ozmmsc.gprsapn = "A6B7C86BC2C6C9D1";
		ozmmsc.gprslogin = "A0B1C265BC";
		ozmmsc.gprspass = "A0B1C265BC";
		mmscList.Add("8BC0C3B5708F5231638E8BAD889D", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88BBB565C2B776";
		ozmmsc.serviceprovider = "81B0AE65";
		ozmmsc.URL = "A0C0BD748E8285C5B2B97EB26896923F8570";
		ozmmsc.wapgw = "6D897F36898D928A797A8A7B396569";
		ozmmsc.gprsapn = "A9BDC0";
		ozmmsc.gprslogin = "A1B0AE65";
		ozmmsc.gprspass = "A1B0AE65";
		mmscList.Add("8BC0C3B5708F522272668FB8ACB6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "89BCB666C3B8";
		ozmmsc.serviceprovider = "88BFAB73BCB9";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA7FB97793A0797B33B8C0";
		ozmmsc.wapgw = "6F8B81388B8F948C7B7C8C7D3B676B";
		ozmmsc.gprsapn = "ABBFC2";
		ozmmsc.gprslogin = "A6BABD";
		ozmmsc.gprspass = "A6BABD";
		mmscList.Add("8BC0C3B5708F52316395B8B5B5BCBA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CBFB969C6BB7A";
		ozmmsc.serviceprovider = "8CBCC27B789EADA9";
		ozmmsc.URL = "A4C4C178928689C9B6BD82BD74AAA87C8C7579C7C18489867D8D";
		ozmmsc.wapgw = "6A7D7B3284838886757F8677346267";
		ozmmsc.gprsapn = "A5B9BC32C4BFCBCBACB9BD77749D";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8BC0C3B5708F5222726696C0BCC875499D90", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88B0B868D0C9C2BC";
		ozmmsc.serviceprovider = "7EB4B86AC6C3";
		ozmmsc.URL = "A3C3C077918588C8B5BC81AF6CA097838535B8BBC877BDCE";
		ozmmsc.wapgw = "667B773083838C8473747F75346361";
		ozmmsc.gprsapn = "A3B7BA30B5B6C0B9B2B17CB567A35D7C8C";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("88B2C3B57B9E9B6363756697ACC1B871B7", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DB5BD6DD5CEC7C1";
		ozmmsc.serviceprovider = "83B9BD6FCBC8";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC186B471A59C888A3ABDC0CD7CC2D3";
		ozmmsc.wapgw = "667B773083838C8473747F75346361";
		ozmmsc.gprsapn = "99AFB365C1BE";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("88B2C3B57B9E9B6363756697ACC1B871B7637D787670", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// In this record, only country, serviceprovider and URL have values; wapgw, gprsapn,
		// gprslogin and gprspass are all empty strings. An entry in mmscList can therefore be
		// missing these values entirely.
		ozmmsc.country = "87AFB767CFC8C1BB";
		ozmmsc.serviceprovider = "7EB7926F76";
		ozmmsc.URL = "A2C2BF76908487";
		ozmmsc.wapgw = "";
		ozmmsc.gprsapn = "";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("88B2C3B57B9E9B6363756698B09CBE22", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// The next record follows the same pattern: wapgw and gprsapn are empty, along with both
		// credentials, and URL is a short string.
		ozmmsc.country = "8CB4BC6CD4CDC6C0";
		ozmmsc.serviceprovider = "83BC97747B";
		ozmmsc.URL = "A7C7C47B95898C";
		ozmmsc.wapgw = "";
		ozmmsc.gprsapn = "";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("88B2C3B57B9E9B6363756698B09CBE226A6BCB346D", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87AFB767CFC8C1BB";
		ozmmsc.serviceprovider = "87AFC36FC9";
		ozmmsc.URL = "A2C2BF769084878B7E7A807C3C616A47453779858D797F847D8A35C0BCBCBB";
		ozmmsc.wapgw = "6F818037898F908B7B7E887C396A6F";
		ozmmsc.gprsapn = "ABB6C2";
		ozmmsc.gprslogin = "A7AFC36FC9";
		ozmmsc.gprspass = "B1AFBB";
		mmscList.Add("88B2C3B57B9E9B63637566A1A8CDBE75", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "79BDA97DBCBE";
		ozmmsc.serviceprovider = "78B8A97DC2C0BEB86488B4B4789C9182";
		ozmmsc.URL = "9FBFBC738D8184C4B1B87DA97091AA7F826CA7B5B5B1C1BDA9C831B3BBB383B4C5";
		ozmmsc.wapgw = "718380398C938F8D7E80877E3C6C6A";
		ozmmsc.gprsapn = "ACC0C372CBCCD08DADBAB8CA7AA6A1797F70BACFC4AEC687B3CD7886B6C0";
		ozmmsc.gprslogin = "9AB0B478BFB3C7";
		ozmmsc.gprspass = "9AB0B478BFB3C7";
		mmscList.Add("7DC3B8CE6B9752316387B3B5C1C4C36BAB639867B0BCB3B174", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7EC2AE82C1C3";
		ozmmsc.serviceprovider = "8FB5BF6BC7C4CEC1B5";
		ozmmsc.URL = "A4C4C178928689C9B6BD82B07496A784476BBAC483ACC3";
		ozmmsc.wapgw = "7385823B8E92988F7F818F803D6B6A";
		ozmmsc.gprsapn = "AEC2C53BD0C1D1C4BDBCCDB779689D898B3BB2CE";
		ozmmsc.gprslogin = "AFB5BF6BC7C4CEC1B5";
		ozmmsc.gprspass = "AFB5BF6BC7C4CEC1B5";
		mmscList.Add("7DC3B8CE6B9752316399ABC6AAC4C276AFAF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "78BCA87CBBBD";
		ozmmsc.serviceprovider = "8AAFB367BFBABB7686A9BABC6E90A1";
		ozmmsc.URL = "9EBEBB728C8083C3B0B77CBB679B947C7C69A8B6BBB9B7B1B98365BEB873B6C3";
		ozmmsc.wapgw = "70827F388B928E8C7D7F867D3B6B69";
		ozmmsc.gprsapn = "ABBFC271CACBCF8CBFB1C2B477A09E7A8076C2C5B8BE81BBBECA38B9C5";
		ozmmsc.gprslogin = "99AFB377BEB2C6";
		ozmmsc.gprspass = "99AFB377BEB2C6";
		mmscList.Add("7DC3B8CE6B975231639AABC0ACC2BE696A86BA6EB9B3A8C2", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "78BCA87CBBBD";
		ozmmsc.serviceprovider = "8A9394";
		ozmmsc.URL = "9EBEBB728C8083C3B0B77CBB6B9C5D718531B8B6C1BAB7B5BBC831BCB8B8";
		ozmmsc.wapgw = "6E807D36898E938A79808A7B3A6967";
		ozmmsc.gprsapn = "A9BDC036CCC0C78AABBC";
		ozmmsc.gprslogin = "AAB3B4";
		ozmmsc.gprspass = "AAB3B4";
		mmscList.Add("7DC3B8CE6B975231639A8FA1", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DB9B775C2C8CBC6B8B0C8";
		ozmmsc.serviceprovider = "84BDBD6BBE";
		ozmmsc.URL = "A5C5C27993878A8E837D8382396467464A377E8A907C8287808D38C3BFBFBE";
		ozmmsc.wapgw = "6E8A8037898C8B8B7B7B857C396866";
		ozmmsc.gprsapn = "AABEC137C0C4CABFAF79B8BD7664A67E";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8BB9C0C06B9BA26BB1ABB97476759C6EB9A5BA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DB9B775C2C8CBC6B8B0C8";
		ozmmsc.serviceprovider = "90BEAF7BCD";
		ozmmsc.URL = "A5C5C27993878A8E7A79867E3B646C47483B7F909083828780";
		ozmmsc.wapgw = "677C783184828785747B8076336466";
		ozmmsc.gprsapn = "A4B8BB";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8BB9C0C06B9BA26BB1ABB9747675A86FABB5C9", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88B4B270BDC3C6C1B3ABC3";
		ozmmsc.serviceprovider = "8BC1B72497B8C2C4BAB2B1BB";
		ozmmsc.URL = "A0C0BD748E8285C5B2B9B3AE72A596834377BCC1B4ABB9BEBEC365C37BAAC5C082BCBB";
		ozmmsc.wapgw = "7385843B8E8F978F7F8492803D7172";
		ozmmsc.gprsapn = "AEC2C5";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8BB9C0C06B9BA26BB1ABB9747675A877B8639867B0B3BCBC63C6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "92BCBE72BCCACCD1B1";
		ozmmsc.serviceprovider = "8CC2B274C7BFACCDB1";
		ozmmsc.URL = "A7C7C47B95898CCCB9C0BEC7457068484E3A";
		ozmmsc.wapgw = "6D877F368888908A797B887B386665";
		ozmmsc.gprsapn = "A9B9C477CAC3BE";
		ozmmsc.gprslogin = "7588";
		ozmmsc.gprspass = "B4C6B57D8C8C90";
		mmscList.Add("8EBAC5BB639BA174A866757494C4B76BB6A8A470A9", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8BB5B76BB5C3C5CAAA";
		ozmmsc.serviceprovider = "8BB5B76BA8B8C27892B5B2B27096";
		ozmmsc.URL = "A0C0BD748E8285C5B2B97EBC6D9F98857A7075B6C0B38783798736827CB4C3C6B7";
		ozmmsc.wapgw = "708985398B8C8E8D7C81897E3B706C";
		ozmmsc.gprsapn = "A480B96FC0BBD0";
		ozmmsc.gprslogin = "6E8192489994A9";
		ozmmsc.gprspass = "81908E45A7";
		mmscList.Add("8EBAC5BB639BA174A86675749ABEC3699EA8C12291B6A9B96EB9", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "90BABC70BAC8CACFAF";
		ozmmsc.serviceprovider = "90BABC70ADBDC77D97BAB7B7759B";
		ozmmsc.URL = "A5C5C27993878ACAB7BE83C172A49D8A7F757ABBC5B88C887E8C3B8781B9C8CBBC";
		ozmmsc.wapgw = "708985398B8C8E8D7C81897E3B706C";
		ozmmsc.gprsapn = "A480B96FC0BBD0";
		ozmmsc.gprslogin = "7386B76DBEB9CE";
		ozmmsc.gprspass = "A6B5B36ACC";
		mmscList.Add("8EBAC5BB639BA174A86675749ABEC3699EA8C12291B6A9B96EB9677AC7867F", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "90BABC70BAC8CACFAF";
		ozmmsc.serviceprovider = "90C5AF7BA1CDBD";
		ozmmsc.URL = "A5C5C27993878ACAB7BE83C17D97A87E8F6BB3BDBB79B5C6BB8A7CBD8C848B888B80";
		ozmmsc.wapgw = "7085813A8C8C908E7D7E897F3C7169";
		ozmmsc.gprsapn = "B3BCBE79CF";
		ozmmsc.gprslogin = "B0C5AF7B";
		ozmmsc.gprspass = "A5C6B0";
		mmscList.Add("8EBAC5BB639BA174A86675749AC9B67492B8B7", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "89B3B569B3C1C3C8A8";
		ozmmsc.serviceprovider = "89BEA8749AC6B6";
		ozmmsc.URL = "9EBEBB728C8083C3B0B77CBA7690A1778864ACB6B472AEBFB48375B6857D84818479";
		ozmmsc.wapgw = "7085813A8C8C908E7D7E897F3C7169";
		ozmmsc.gprsapn = "B3BCC17CC0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EBAC5BB639BA174A86675749AC9B67492B8B7226CBD7979", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88C3BF737CA6CDCEB4";
		ozmmsc.serviceprovider = "7184823C7C83A1B39977";
		ozmmsc.URL = "A8C8C57C968A8D91868086824271674E553A80928A888D8A8191";
		ozmmsc.wapgw = "69857B3285898E86757B8977346662";
		ozmmsc.gprsapn = "A0B7AC77C0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("83C0C5BB2276A170AA667574788586326A6B98559070", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "89C4C0747DA7CECFB5";
		ozmmsc.serviceprovider = "748296629EA8A1A29C9386";
		ozmmsc.URL = "A9C9C67D978B8E927E7D8C823B6B6F48533E8A8D8A7F888C81CD7ACDB9";
		ozmmsc.wapgw = "6B807C3587898989787A887A376967";
		ozmmsc.gprsapn = "A8BCBF34BE84CDC3BAAEB87A6AA3A1428072";
		// At two characters, this gprslogin is the shortest non-empty field in the table. A
		// one-byte-pair value is stored the same way as any other.
		ozmmsc.gprslogin = "74";
		ozmmsc.gprspass = "72878541";
		mmscList.Add("83C0C5BB2276A170AA6675747A8299578B8F9743928B74", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "81BCB86C759FC6C7AD";
		ozmmsc.serviceprovider = "7CA197";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA7FC166A260758A7276C2B7BB888B7A8837";
		ozmmsc.wapgw = "6A867C33868A8F8776808A78356265";
		ozmmsc.gprsapn = "9CC1B772C2C7";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("83C0C5BB2276A170AA6675748AA9A2", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "84BFBB6F78A2C9CAB0";
		ozmmsc.serviceprovider = "8AB5C428AFC6CCC8AD6AA1BC6A9EA17E8D81";
		ozmmsc.URL = "A4C4C178928689C9B6BDB77B76ACA2847B71B7C0C9C37FB9BCC8428D817B8C";
		ozmmsc.wapgw = "6E8A80378A8E938B7B7C867C396667";
		ozmmsc.gprsapn = "AABEC1";
		ozmmsc.gprslogin = "B3C7BA";
		ozmmsc.gprspass = "B3C7BA";
		mmscList.Add("83C0C5BB2276A170AA66757495BACC22A1B2C76EA86794BF64BDB3BBC5CD", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "80BBB76B749EC5C6AC";
		ozmmsc.serviceprovider = "87BAAE369AC5BBBD656E939C505A";
		ozmmsc.URL = "A0C0BD748E8285897E787E7A3A695F464D32788A828085827989";
		ozmmsc.wapgw = "69857B3285898E86757B8977346662";
		ozmmsc.gprsapn = "A0B7AC77C0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("83C0C5BB2276A170AA66757496C3BA3490B5BA67646F8AA34E7D", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "85C0BC7079A3CACBB1";
		ozmmsc.serviceprovider = "8D969D59A59DAE";
		ozmmsc.URL = "A5C5C27993878ACAB7BE83BE6EA5A6827F7C7ABBC5B880BFB98B76C3C5";
		ozmmsc.wapgw = "6C867E3587898A89787C847A37676A";
		ozmmsc.gprsapn = "ABB4BB77C3BBCC89B5B6C6";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("83C0C5BB2276A170AA667574979AA4529688A8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "83BEBA6E77A1C8C9AF";
		ozmmsc.serviceprovider = "8EBCAD79ABC5C7C0759FC2B0689AA3827D";
		ozmmsc.URL = "A3C3C077918588C8B5BC81BF7495A6888775AF84B7B8BD83B4C536C7B5BCCFBBC9";
		ozmmsc.wapgw = "6F8480398B8A968D7C7D907E3B6871";
		ozmmsc.gprsapn = "B2C0B17DCFC9CBC4";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("83C0C5BB2276A170AA6675749AC2B6749EB2C367719DB6B463BAB6C0B6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "84BFBB6F78A2C9CAB0";
		ozmmsc.serviceprovider = "8FA59B4C99B0";
		ozmmsc.URL = "A4C4C178928689C9B6BDB77B75A2A8438C7DB9BBB6C37FB9BCC8428D817B8C";
		ozmmsc.wapgw = "6D827E378A8B8C8B7A7B877C396667";
		ozmmsc.gprsapn = "B0BEBB7C";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("83C0C5BB2276A170AA6675749AAAA3468B9C", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "91C1C47EC2799DC4BDB5B9B0";
		ozmmsc.serviceprovider = "81B7BB769D";
		ozmmsc.URL = "A6C6C37A94888BCBB8BF84B277A69980876F7BBCC67ACDB9";
		ozmmsc.wapgw = "67837D30828485847475847534645F";
		ozmmsc.gprsapn = "A3B7BA";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EC0CCC86A4B7368B5AFA9B567847545AFAFC145", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8FBFC27CC0779BC2BBB3B7AE";
		ozmmsc.serviceprovider = "89A49B";
		ozmmsc.URL = "A4C4C178928689C9B6BD82BA7CA363788836C5B884B7BEC97CD269C5B6B9BD";
		ozmmsc.wapgw = "6E8A843789898C8B7C7F857C3B6A67";
		ozmmsc.gprsapn = "AACA9B5DA7";
		ozmmsc.gprslogin = "A9C4BB75C5CA";
		ozmmsc.gprspass = "A9C4BB75C5CA";
		mmscList.Add("8EC0CCC86A4B7368B5AFA9B56784754F9E91", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "92C2C57FC37A9EC5BEB6BAB1";
		ozmmsc.serviceprovider = "95BCC272C4C8";
		ozmmsc.URL = "A7C7C47B95898CCCB9C085C674AA9F818A78BDBCC1B9B987B3CD39D2B5";
		ozmmsc.wapgw = "6C88823587898A89797A897A396866";
		ozmmsc.gprsapn = "B1BCB97A";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EC0CCC86A4B7368B5AFA9B567847558B3B5BC6BB2", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "93C3C680C47B9FC6BFB7BBB2";
		ozmmsc.serviceprovider = "96C3B56DBFCACB";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC1BB7F82A89D7A807BBC8FC6B383BDC08D86BA";
		ozmmsc.wapgw = "6B87813486858E88787A8A79366369";
		ozmmsc.gprsapn = "A7BBBE34CCC4BCBBAAB7BF797498A7";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EC0CCC86A4B7368B5AFA9B567847558B9A7B665B3B4", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "83C1BD67BBC1";
		ozmmsc.serviceprovider = "7DB3B772B9C4C5";
		ozmmsc.URL = "A2C2BF76908487C7B4BB80AE6B9F9F76867377B8C276B8C0";
		ozmmsc.wapgw = "678179308284858473768775326267";
		ozmmsc.gprsapn = "A3B7BA";
		ozmmsc.gprslogin = "7DB3B772B9C4C5";
		ozmmsc.gprspass = "82C78F3A89BB";
		mmscList.Add("84C4C9B5679752316389ABC0B3B8C46F", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "89C7C36DC1C7";
		ozmmsc.serviceprovider = "8FC6B27AC3C07EA9C0C0B9B678";
		ozmmsc.URL = "A8C8C57C968A8D91868086824271674B4F3C7D8C8E7DC8BFC3D578BEC9C28DC8C9C7";
		ozmmsc.wapgw = "718D833A8D8C968E7D7F897F3C6E6E";
		ozmmsc.gprsapn = "B7B5C13ACBCDBFCEB4B386B47B67A285";
		ozmmsc.gprslogin = "AFC6B27AC3C0";
		ozmmsc.gprspass = "ADC3B375C8C09394";
		mmscList.Add("84C4C9B5679752316395B8B5B5BCBA2293B6C763A9B3", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "82C0BC66BAC0";
		ozmmsc.serviceprovider = "88BFAB73BCB977A2B9B9B2AF71";
		ozmmsc.URL = "A1C1BE758F83868A7F797F7B3B6A6044483576858776C1B8BCCE71B7C2BB86C1C2C0";
		ozmmsc.wapgw = "718D833A8D8C968E7D7F897F3C6E6E";
		ozmmsc.gprsapn = "B5CBB27C8ACAD0C1BBB5BD7F6FA8678289";
		ozmmsc.gprslogin = "A8BFAB73BCB9";
		ozmmsc.gprspass = "A6BCAC6EC1B98C8D";
		mmscList.Add("84C4C9B5679752316395B8B5B5BCBA2293B6C763A9B36778788670", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "85B4AF68C5BBB677";
		ozmmsc.serviceprovider = "7AB0B477B8BE75A5ADACB4BA6C91";
		ozmmsc.URL = "9FBFBC738D8184887B777D793A5E624548317881BDB2BF80BFB773B5BAA9";
		ozmmsc.wapgw = "6D877F368888928A7B7F887B38656A";
		ozmmsc.gprsapn = "A9BDC0";
		ozmmsc.gprslogin = "A4B8BB";
		ozmmsc.gprspass = "A4B8BB";
		mmscList.Add("89BABEB97494932263756697ACC1C967B663A36BABACB9B963", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DBCB770CDC3BE7F";
		ozmmsc.serviceprovider = "86BFBF2BA8C9BFC8B8B2";
		ozmmsc.URL = "A7C7C47B95898CCCB9C085B777A7AF878E77B288BBBCC188BDCB7EBB";
		ozmmsc.wapgw = "6A7F7B348785888877808479366367";
		ozmmsc.gprsapn = "A1BABA73C3C8";
		ozmmsc.gprslogin = "ACC0C3";
		ozmmsc.gprspass = "ACC0C3";
		mmscList.Add("89BABEB9749493226375669BB3C4754FB9A5BE6EA9", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DBCB770CDC3BE";
		ozmmsc.serviceprovider = "8CA79E2BA9C3C4C4BEB6B8";
		ozmmsc.URL = "A7C7C47B95898C907C7B888944666A494E398689CBB2C6CFBCC37FCB83BBCACD";
		ozmmsc.wapgw = "6E837F388B92958C7D7D887D3A6769";
		ozmmsc.gprsapn = "B5B7B138C1C9CED179B9CABD78A09E7C8D73AE87C5B1C7";
		ozmmsc.gprslogin = "B6B8B2";
		ozmmsc.gprspass = "B6B8B2";
		mmscList.Add("89BABEB974949322726693A89575A36BB1A8C76BA5", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CB4AA6DC0B4C4BC";
		ozmmsc.serviceprovider = "79959C";
		ozmmsc.URL = "A0C0BD748E8285C5B2B97EB673939A7D7A70B0B9B674B0C177CB6C";
		ozmmsc.wapgw = "6B7D7D33868B878778798A78356566";
		ozmmsc.gprsapn = "A6C2B679BEC1BCBDAFA8";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8FB9B8BD6E8CA0666375669590A8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EB6AC6FC2B6C6BE67";
		ozmmsc.serviceprovider = "7EA28C49";
		ozmmsc.URL = "A2C2BF76908487C7B4BB80AF7A9496417A7577C9BB8287847B8B35";
		ozmmsc.wapgw = "6B7D7D3386898C8778778178366565";
		ozmmsc.gprsapn = "A6BABD";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8FB9B8BD6E8CA066636675748BA99645", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "93BBB174C7BBCBC36C";
		ozmmsc.serviceprovider = "93C5C5707BA7CCD5B1";
		ozmmsc.URL = "A7C7C47B95898CCCB9C085C47DAD9D8F8B7DBABE86BBB9CD8A963B88867D";
		ozmmsc.wapgw = "6C817D3688878E8A797A8B7B38686E";
		ozmmsc.gprsapn = "A9BDC0";
		ozmmsc.gprslogin = "B3C5C570";
		ozmmsc.gprspass = "B3C5C570";
		mmscList.Add("8FB9B8BD6E8CA066636675749BC7CA676A90C478A9", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87ABBB63C4";
		ozmmsc.serviceprovider = "87BEAC6E";
		ozmmsc.URL = "9EBEBB728C8083C3B0B7C07573A3947B806FB87FC0A5";
		ozmmsc.wapgw = "7085813A8C8D918E7D7E907F3C696C";
		ozmmsc.gprsapn = "ADC1C43ACDCFC3CC";
		ozmmsc.gprslogin = "A3B7BA";
		ozmmsc.gprspass = "A3B7BA";
		mmscList.Add("8CB2CBB5744B612294BAABC0", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7EB1B57AB9C0C8";
		ozmmsc.serviceprovider = "89A49035AEC6BEBDAFB9C2B22877967D8B69B4C5";
		ozmmsc.URL = "A4C4C1789286898D807C827E40636D4847397D90";
		ozmmsc.wapgw = "6F8981388A8A948C7B848B7D3A6A6B";
		ozmmsc.gprsapn = "ABBFC2";
		ozmmsc.gprslogin = "A9BDC0";
		ozmmsc.gprspass = "A9BDC0";
		mmscList.Add("7DB2BFC66394A022726693A88A82AB71AEA4BB71B2AC679263BCB9B3BAC2", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DB0B479B8BFC7";
		ozmmsc.serviceprovider = "7DB0C06CC3B9C8";
		ozmmsc.URL = "A3C3C0779185888C817B817D3D6C62474E357B8683BCB5C7C2C66CC8C379C6C3CA";
		ozmmsc.wapgw = "708C82398C90958D7C7D887E3B686A";
		ozmmsc.gprsapn = "ACC0C339BDBBD1C4B8B0C67E6EA7A5";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7DB2BFC66394A022726688B5BBBAC165B9", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FC3C377BEC1";
		ozmmsc.serviceprovider = "81A4A229A6C7BDC6B6B0";
		ozmmsc.URL = "A5C5C27993878ACAB7BE83B27CAA647989767ABAC47ABFC4C1BF";
		ozmmsc.wapgw = "687D79328583868675768677356162";
		ozmmsc.gprsapn = "9CBFBD32C1C0C9";
		ozmmsc.gprslogin = "AABEC1";
		ozmmsc.gprspass = "AABEC1";
		mmscList.Add("7DC3CCC267945231638A99A867A2C464B3AFBA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "81BAB878BB";
		ozmmsc.serviceprovider = "81BAB878BB79A9CDADB5C2B4";
		ozmmsc.URL = "A6C6C37A94888BCBB8BFB97D77A6A58B807CBBBECB7AB6C7BC";
		ozmmsc.wapgw = "677C78318382858574757F76346762";
		ozmmsc.gprsapn = "9AB8BF64C3";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7EB9C0C2634B612286AEAFC2A875A271ACACC167", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "81BAB878BB";
		ozmmsc.serviceprovider = "81BAB878BB79B1CCB4AFC5BC";
		ozmmsc.URL = "A6C6C37A94888BCBB8BF84BC83ACA580496DBCC685AFC1";
		// Another wapgw value shorter than the usual thirty characters, like the few others spread
		// through the table.
		ozmmsc.wapgw = "7186823B8D8A8F8F7F868B";
		ozmmsc.gprsapn = "B6C3BB84BECC";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7EB9C0C2634B612286AEAFC2A875AA70B3A6C46F", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "85BEBE6BB8C4";
		ozmmsc.serviceprovider = "81B0BF7BC3BFC7C6";
		ozmmsc.URL = "A3C3C077918588C8B5BC81B268A7A8808175B584BEB87F";
		ozmmsc.wapgw = "728E843B8E92978F7E848E803D6B6A";
		ozmmsc.gprsapn = "AEC2C5";
		ozmmsc.gprslogin = "A8BCBF";
		ozmmsc.gprspass = "A8BCBF";
		mmscList.Add("85C0C9B863995231638CA7C7BBC1BE70B5", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "86BFBF6CB9C5";
		ozmmsc.serviceprovider = "89BFAF71C4BC9DCBB6";
		ozmmsc.URL = "A4C4C1789286898D807C827E3E636643523E7ACABABCC7C2B2CF7B84BEB8CD";
		ozmmsc.wapgw = "6E8880378989918B7A7B867C396668";
		ozmmsc.gprsapn = "AABEC137C6C7BDC6B6B0B8BD7664A085";
		ozmmsc.gprslogin = "A9BDC0";
		ozmmsc.gprspass = "A9BDC0";
		mmscList.Add("85C0C9B8639952316393B5B6B0C1BA45B9B0", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "83BCBC69B6C2";
		ozmmsc.serviceprovider = "8EBAB86EB6BC";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA7FBF72A09B737E33ABC3BF";
		ozmmsc.wapgw = "6F8480398B8A8E8D7C7D887E3B6968";
		ozmmsc.gprsapn = "ACC0C3";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("85C0C9B863995231639BB3C2B0B6BD", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7BBAB26BC8BEB9";
		ozmmsc.serviceprovider = "88B3AF70C3B6";
		ozmmsc.URL = "A2C2BF769084878B7776837B34646444453778";
		ozmmsc.wapgw = "6E8A80378A8E938B7A80877C396669";
		ozmmsc.gprsapn = "ABB6B273C6B9C8CABD";
		ozmmsc.gprslogin = "A7BBBE";
		ozmmsc.gprspass = "A7BBBE";
		mmscList.Add("7CBDBEB974949322726694B9ABBFC263", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EB9C82CB6C0BFCCAEBCBC";
		ozmmsc.serviceprovider = "96C3B56DC2CACCC5";
		ozmmsc.URL = "A8C8C57C968A8DD0C5C286C77B9D9A7F8C7AB489C7B3C988BFD93BC9CDC3D1C0CAB8";
		ozmmsc.wapgw = "718B833A8C8E8E8E7D81907F3C696C";
		ozmmsc.gprsapn = "ACBDC7718AD1CDC4AEB4C7BF71679C888A";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("89B6CE745C90936EA4B4AA747675AB71AEA4BB71B2AC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DBABA7CB7C0C1BB67";
		ozmmsc.serviceprovider = "89C0AC74BDBA78ADB3B7C8B074A69E82";
		ozmmsc.URL = "A2C2BF76908487C3B4B5C57975A594817E6B77C8BE";
		ozmmsc.wapgw = "718483398C8F8E8D7E7D8F7E3C6C6D";
		ozmmsc.gprsapn = "ACC0C3";
		ozmmsc.gprslogin = "B1AFBB";
		ozmmsc.gprspass = "B1AFBB";
		mmscList.Add("8EBDC6CA63969B636366757496C7B670B1A87555B0B6BDB570C7B2C1", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EBBBB7DB8C1C2BC";
		ozmmsc.serviceprovider = "8F7C9976B9BFC5C0689CBFBB7D99A2878376";
		ozmmsc.URL = "A3C3C077918588C8B5BC";
		ozmmsc.wapgw = "718D833A8D91968E7D7E897F3C696A";
		ozmmsc.gprsapn = "ADC1C4";
		ozmmsc.gprslogin = "A8BCBF";
		ozmmsc.gprspass = "A8BCBF";
		mmscList.Add("8EBDC6CA63969B63637566A874A2C464B3AFBA2297B3B6C667C2BABDC0", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8BB1BB66BDB476B9B3AA7096739FA5768369AEC5C0";
		ozmmsc.serviceprovider = "85BBAB78B9BF85ACAAB2B5B773A3";
		ozmmsc.URL = "A0C0BD748E8285C5B2B97EB67393A5768132AAC27FBFC281BCBC76C7B9ACCAC683B9C0C5";
		ozmmsc.wapgw = "687B7E3082878984747D8075326262";
		ozmmsc.gprsapn = "A3B7BA";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EB6C9B66B8C5263B1AA66A1B6C3C967B8A8BC74B36776704FC3A9C6B6C0859BAB6EBBBF71C3", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EB4BE69C0B779BCB6AD739976A2A879866CB1C8C3";
		ozmmsc.serviceprovider = "88BEBA6CCB";
		ozmmsc.URL = "A3C3C0779185888C817B817D3D6C62455037788784797FC8B1CC7DC0B5BECC85C4BCC9";
		ozmmsc.wapgw = "7186823B8D8C8F8F7E7F8E803D6B73";
		ozmmsc.gprsapn = "AEC2C53BCACBCDC6C2B2C08070A9A7";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EB6C9B66B8C5263B1AA66A1B6C3C967B8A8BC74B36776704FC3B5B7C5", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CB2BC67BEB577BAB4AB719774A0A677846AAFC6C1";
		ozmmsc.serviceprovider = "86A19D";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA7FB779A562484A33BCB9BEACB9C2B7867EC77DB5C4C784C4B5C3AF7376";
		ozmmsc.wapgw = "6A847C3385858E87767F8678366563";
		ozmmsc.gprsapn = "A6BABD";
		ozmmsc.gprslogin = "A6C1BD";
		ozmmsc.gprspass = "69837E";
		mmscList.Add("8EB6C9B66B8C5263B1AA66A1B6C3C967B8A8BC74B36776704FA89A", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "91B7C16CC3BA7CBFB9B0769C79A5AB7C896FB4CBC6";
		ozmmsc.serviceprovider = "8EC4BE57C9C7D0C3";
		ozmmsc.URL = "A6C6C37A94888BCBB87ACCBE7C65A7898A77BCC7CBB181BBBECA";
		ozmmsc.wapgw = "69857B3285898E86777A8677346166";
		ozmmsc.gprsapn = "A5B9BC32C4C5C5C5B4B4C4AE3294A07E";
		ozmmsc.gprslogin = "ABBFC2";
		ozmmsc.gprspass = "ABBFC2";
		mmscList.Add("8EB6C9B66B8C5263B1AA66A1B6C3C967B8A8BC74B367767052C6B69FC0C2CAAC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DB2B972CCCCBCCB";
		ozmmsc.serviceprovider = "8AC0B072C5C1C9C8";
		ozmmsc.URL = "A5C5C27993878ACAB7BE84";
		ozmmsc.wapgw = "728C843B8D8E948F7E8189803D6B6C";
		ozmmsc.gprsapn = "AEC2C53BCACBC1CABAB8C7BD84A9AC86823BB3CBC7";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8BB2C2BD759F9370637566A1B6B7BE6EB3B1C0", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8FB4BB74CECEBECD";
		ozmmsc.serviceprovider = "8FA79D578AAFC3CEBAB2";
		ozmmsc.URL = "A7C7C47B95898CD6C3C485C571A7A67D8978C188BBBCC193888E";
		ozmmsc.wapgw = "69837B3284848C8675778377346368";
		ozmmsc.gprsapn = "ADB2B872B981C6C1B2B3C3";
		ozmmsc.gprslogin = "B4B9BF79C0";
		ozmmsc.gprspass = "B4B9BF79C0";
		mmscList.Add("8BB2C2BD759F9370637566A49BA2A1319FA9C470A9", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88ADB46DC7C7B7C6";
		ozmmsc.serviceprovider = "88A0965083A8BCC7B3AB";
		ozmmsc.URL = "A0C0BD748E8285CFBCBD7EBE6AA09F768271BA81B4B5BA8C8187";
		ozmmsc.wapgw = "69837B3284848C8675778377346368";
		ozmmsc.gprsapn = "ADB2B872B981C3C5B8";
		ozmmsc.gprslogin = "ADB2B872B9";
		ozmmsc.gprspass = "ADB2B872B9";
		mmscList.Add("8BB2C2BD759F9370637566A49BA2A1319FA9C470A9676FC6347D", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "90B5BC75CFCFBFCE6D";
		ozmmsc.serviceprovider = "90A89E588BB0C4CFBBB3";
		ozmmsc.URL = "A8C8C57C968A8DD7C4C586C672A8A77E8A79C289BCBDC294898F";
		ozmmsc.wapgw = "69837B3284848C8675778377346368";
		ozmmsc.gprsapn = "ADB2B872B981C6C3B2B3C3";
		ozmmsc.gprslogin = "B5BAC07AC1";
		ozmmsc.gprspass = "B5BAC07AC1";
		mmscList.Add("8BB2C2BD759F93706366757497A9A24E7998BB71B2AC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// This record matches the one two blocks up in every field except gprsapn, and its key
		// differs from that record's key only in one character near the end. The next block
		// repeats the same pattern.
		ozmmsc.country = "88ADB46DC7C7B7C6";
		ozmmsc.serviceprovider = "88A0965083A8BCC7B3AB";
		ozmmsc.URL = "A0C0BD748E8285CFBCBD7EBE6AA09F768271BA81B4B5BA8C8187";
		ozmmsc.wapgw = "69837B3284848C8675778377346368";
		ozmmsc.gprsapn = "ADB2B872B981C6C4B2B3C3";
		ozmmsc.gprslogin = "ADB2B872B9";
		ozmmsc.gprspass = "ADB2B872B9";
		mmscList.Add("8BB2C2BD759F9370637566A49BA2A1319FA9C470A9676FC6357D", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// This record is a third near-copy in that group: country, serviceprovider, URL, wapgw and
		// credentials are unchanged, while gprsapn and one key character differ.
		ozmmsc.country = "88ADB46DC7C7B7C6";
		ozmmsc.serviceprovider = "88A0965083A8BCC7B3AB";
		ozmmsc.URL = "A0C0BD748E8285CFBCBD7EBE6AA09F768271BA81B4B5BA8C8187";
		ozmmsc.wapgw = "69837B3284848C8675778377346368";
		ozmmsc.gprsapn = "ADB2B872B981C6C5B2B9";
		ozmmsc.gprslogin = "ADB2B872B9";
		ozmmsc.gprspass = "ADB2B872B9";
		mmscList.Add("8BB2C2BD759F9370637566A49BA2A1319FA9C470A9676FC6367D", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "89AEB56EC8C8B8C7";
		ozmmsc.serviceprovider = "8DB2B66AC3C3C97996A8BCB378A69380";
		ozmmsc.URL = "A1C1BE758F8386C6B3BAC5AF7197A08188";
		ozmmsc.wapgw = "6C867E3587879189787A8C7A376565";
		ozmmsc.gprsapn = "A8BCBF";
		ozmmsc.gprslogin = "8DB2B66AC3C3C9";
		ozmmsc.gprspass = "8DB2B66AC3C3C9";
		mmscList.Add("8BB2C2BD759F9370637566A8ACC1BA70B9B57552A5B2B0C376B5B5", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "86ABB26BC5C5B5C4";
		ozmmsc.serviceprovider = "8DABB96BB671A8BBAFA9B1B66F";
		ozmmsc.URL = "9EBEBB728C80838773728275325D60424531B8B6C1BAB7B5BBC8319C9898";
		ozmmsc.wapgw = "6C817D3688878E8A797A867B386566";
		ozmmsc.gprsapn = "A9BDC036CFB8CCC5AD";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8BB2C2BD759F9370637566ABA8C7BE666A97BA6EA9AAB6BD", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7EB4C375C9";
		ozmmsc.serviceprovider = "86BCAC6EA3BDC3";
		ozmmsc.URL = "A1C1BE758F83868A76758878366560444A3F80848279";
		ozmmsc.wapgw = "7085813A8C8B958E7D7F8B7F3C6B6A";
		ozmmsc.gprsapn = "ADC3B375CAC4CACDBAC1";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("80B8D0C4764B612290B5A8BD95BEC1", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "85BBCA7CD0";
		ozmmsc.serviceprovider = "96C3B56DC2CACCC56D93BFCA7CAD";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC186C77B9D9A7F8C7AB489BCBDC288B6C63BCCBAC1D4C7C1C8CE89BE798D";
		ozmmsc.wapgw = "6A837D3386868887777E8978356264";
		ozmmsc.gprsapn = "A6BABD33CBC3BBBAACB6BFAF3395A17F446AAF";
		ozmmsc.gprslogin = "ADC1C4";
		ozmmsc.gprspass = "ADC1C4";
		mmscList.Add("80B8D0C4764B612299B5AAB5ADC4C3676A88BC7BB4BB", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "81C3C177C6C0BB";
		ozmmsc.serviceprovider = "7EC2AE7EC7BAC9C9";
		ozmmsc.URL = "A4C4C1789286898D827E827F3869634747397B";
		ozmmsc.wapgw = "6E8A82378B888F8B7A7B877C39666C";
		ozmmsc.gprsapn = "AABEC1";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("80C4CBC370949322726688C6A8CBC465B9B0", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7EC0BE74C3BDB8";
		ozmmsc.serviceprovider = "7EB9B378B6";
		ozmmsc.URL = "A1C1BE758F83868A7F7B7F7C35666044443678";
		ozmmsc.wapgw = "6E8A82378B888F8B7A7B877C39666C";
		ozmmsc.gprsapn = "AABEC1";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("80C4CBC37094932272668BC0B0C8B6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7CBEBC72C1BBB6";
		ozmmsc.serviceprovider = "7C989C";
		ozmmsc.URL = "9FBFBC738D8184C4B1B87DAD70A45E757932B9B7C2BBB8B6BCC932BDB9B9";
		ozmmsc.wapgw = "6E818436888E8B8A797D867B386D67";
		ozmmsc.gprsapn = "A9BDC036BDC4CE8AAEAF";
		ozmmsc.gprslogin = "9CB8BC";
		ozmmsc.gprspass = "9CB8BC";
		mmscList.Add("80C4CBC37094932272668BA19B", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "81C3C177C6C0BB";
		ozmmsc.serviceprovider = "819DA1";
		ozmmsc.URL = "A4C4C178928689C9B6BD82B275A9637A7E37BEBCC7C0BDBBC1CE37C2BEBE";
		ozmmsc.wapgw = "6E818436888E8B8A797D867B386D67";
		ozmmsc.gprsapn = "A9BDC03A86BCC7D077AFB9";
		ozmmsc.gprslogin = "A1BDC1";
		ozmmsc.gprspass = "A1BDC1";
		mmscList.Add("80C4CBC37094932272668BA19B757D787C6C", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7EC0BE74C3BDB8";
		ozmmsc.serviceprovider = "8D92964A87";
		ozmmsc.URL = "A1C1BE758F8386C6B3BAB47879979E774833ADB9";
		ozmmsc.wapgw = "6F8B82388A8A8E8C7B80867D3A676D";
		ozmmsc.gprsapn = "ABBFC238CEBEC8C37D7ABBB4";
		ozmmsc.gprslogin = "B0AEBA";
		ozmmsc.gprspass = "B0AEBA";
		mmscList.Add("80C4CBC37094932272669A99939A87", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "83C5C379C8C2BD";
		ozmmsc.serviceprovider = "92979B4F8C";
		ozmmsc.URL = "A6C6C37A94888BCBB8BFB97D7E9CA37C4D38B2BE";
		ozmmsc.wapgw = "6F8B82388A8A8E8C7B80867D3A676D";
		ozmmsc.gprsapn = "B5B3BF38CEBEC8C37D7ABBB4";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("80C4CBC37094932272669A99939A872272B9872B", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7EC0BE74C3BDB8";
		ozmmsc.serviceprovider = "93BCBC77C4";
		ozmmsc.URL = "A1C1BE758F83868A7F7B7F7C35666044443678";
		ozmmsc.wapgw = "6E8A82378B888F8B7A7B877C39666C";
		ozmmsc.gprsapn = "AABEC1";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("80C4CBC3709493227266A0C3B9C7C4", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "86B4BA80B8";
		ozmmsc.serviceprovider = "8EB0B268C9BFBCCAB5";
		ozmmsc.URL = "A3C3C077918588C8B5BC81B377A6A7428B68B0B7C6B2B3C4B9886AC3BD";
		ozmmsc.wapgw = "6C867E3587888B897879857A37676C";
		ozmmsc.gprsapn = "A8BCBF35CAB7BFBCBAB2B6BB7462978385";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("86B6C5CD634B612296A7ACB5B9BEB871B7", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8AABB079B3BF";
		ozmmsc.serviceprovider = "79929B";
		ozmmsc.URL = "9EBEBB728C8083C3B0B77CAC6F9E9C744170AAC5897C7B8079";
		// At fourteen characters, this wapgw value is the shortest non-empty wapgw in the table;
		// it is still stored as is.
		ozmmsc.wapgw = "67797831838085";
		ozmmsc.gprsapn = "9CB8B770B8";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8FB2C0CB6399523163898EA8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8AABB079B3BF";
		ozmmsc.serviceprovider = "7C8F9B";
		ozmmsc.URL = "9EBEBB728C8083C3B0B7";
		ozmmsc.wapgw = "7285813A8E8F8F8E7E87917F3D7272";
		ozmmsc.gprsapn = "A6B9C57AC1CF8E91";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8FB2C0CB63995231638C8BA8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8FB0B57EB8C4";
		ozmmsc.serviceprovider = "8194A0";
		ozmmsc.URL = "A3C3C077918588C8B5BC";
		ozmmsc.wapgw = "7285813A8E8F8F8E7E87917F3D7272";
		ozmmsc.gprsapn = "B0C6B67CBDC4C2";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8FB2C0CB63995231638C8BA8677DCB3473", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// This record repeats the previous one except for gprsapn and the final character pair of
		// the key, the same near-copy pattern seen in earlier groups.
		ozmmsc.country = "8FB0B57EB8C4";
		ozmmsc.serviceprovider = "8194A0";
		ozmmsc.URL = "A3C3C077918588C8B5BC";
		ozmmsc.wapgw = "7285813A8E8F8F8E7E87917F3D7272";
		ozmmsc.gprsapn = "A6B9C57FBFC7D3C2";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8FB2C0CB63995231638C8BA8677DCB3573", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8BACB17AB4C075";
		ozmmsc.serviceprovider = "82929C";
		ozmmsc.URL = "9FBFBC738D8184C4B1B87DB36AA49D7D8731B4B7C473C0C877C370C37BBDB6C2B8B9B5";
		ozmmsc.wapgw = "728C843B8D8E978F7E828C803D6A6F";
		ozmmsc.gprsapn = "ACBCC67ACACF";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8FB2C0CB639952227266919B9B", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EAFB47DB7C3";
		ozmmsc.serviceprovider = "87BDAD6FCAB6C1";
		ozmmsc.URL = "A2C2BF76908487C7B4BB80B875959878836FAFBA81B6B4C87AC673C67EC0B9C5BBBCB8";
		ozmmsc.wapgw = "728E843B8E92978F7E8690803D6A6F";
		ozmmsc.gprsapn = "A8C5C4808E";
		ozmmsc.gprslogin = "A1BEBD79";
		ozmmsc.gprspass = "A1BEBD79";
		mmscList.Add("8FB2C0CB639952316393B5B6B0C9B66B", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "94B5BA83BDC9";
		ozmmsc.serviceprovider = "94B5BA83BDC97ECDBCB0C1BD71";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC187";
		ozmmsc.wapgw = "7186823B8D8C908F7E7F8A803D6A6C";
		ozmmsc.gprsapn = "AEC2C5";
		ozmmsc.gprslogin = "B7B5C1";
		ozmmsc.gprspass = "B7B5C1";
		mmscList.Add("8FB2C0CB63995231639AA7BDBEB6C322B7B2B76BB0AC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "90B1B67FB9C5";
		ozmmsc.serviceprovider = "90C2AE76CB98CDC5AA";
		ozmmsc.URL = "A4C4C178928689C9B6BD";
		ozmmsc.wapgw = "7285823A8C92968E7F808C7F3D6969";
		ozmmsc.gprsapn = "A8B5BF77";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8FB2C0CB63995231639AB8B5B5C89675B3A4", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8BC0BA6EB8CB";
		ozmmsc.serviceprovider = "78C1AD64";
		ozmmsc.URL = "9FBFBC738D8184C4B1B87DA97995913E7772B380C4B77BC4ADC879BCB1BAC881C0B8C5";
		ozmmsc.wapgw = "7386853B8E92908F7F848A803F6A6B";
		ozmmsc.gprsapn = "AEC2C5";
		ozmmsc.gprslogin = "A4B8BB";
		ozmmsc.gprspass = "A4B8BB";
		mmscList.Add("8FC6C9BF67A452316387BCB9A8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EC3BD71BBCE";
		ozmmsc.serviceprovider = "8EB3B779BFC278";
		ozmmsc.URL = "A2C2BF769084878C787F807E376165464A347A8D8D7E7F847C8853A0809CBDC7CCBABAC8";
		ozmmsc.wapgw = "687B7E308284858475778175326067";
		ozmmsc.gprsapn = "A3B7BA";
		ozmmsc.gprslogin = "A7BBBE";
		ozmmsc.gprspass = "A7BBBE";
		mmscList.Add("8FC6C9BF67A45231639AABC0BABEC222", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8FC4BE72BCCF";
		ozmmsc.serviceprovider = "8FC4BE72BABBC5C7";
		ozmmsc.URL = "A3C3C077918588C8B5BC81C07CA69F777D73B684B7B8BD83C0CC36C7B5BCCFC2BCC3C984B97488";
		ozmmsc.wapgw = "6B7E7C3387898987777D8A78376369";
		ozmmsc.gprsapn = "A6BABD";
		ozmmsc.gprslogin = "A8BCBF";
		ozmmsc.gprspass = "A8BCBF";
		mmscList.Add("8FC6C9BF67A45231639ABBC6B2B8BA6EB6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87B8C06FCCB7C7C4A9";
		ozmmsc.serviceprovider = "7DB8C06C77";
		ozmmsc.URL = "A3C3C077918588C8B5BCB6";
		ozmmsc.wapgw = "728E843B8E92978F7F8489803D6A6C";
		ozmmsc.gprsapn = "AEC2C5";
		ozmmsc.gprslogin = "A8BCBF47C4C3CC";
		ozmmsc.gprspass = "A8BCBF";
		mmscList.Add("87BACBBC778CA06BA466757489BEC9676A", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87B8C06FCCB7C7C4A9";
		ozmmsc.serviceprovider = "8F94984C89";
		ozmmsc.URL = "A3C3C077918588C8B5BCB67A7B99A0794A35B6CA83";
		ozmmsc.wapgw = "708C83398B8B8F8D7C81877E3B6A71";
		ozmmsc.gprsapn = "ACC0C339CFBFC9C47E7BC3C4";
		ozmmsc.gprslogin = "B2B0BC";
		ozmmsc.gprspass = "B2B0BC";
		mmscList.Add("87BACBBC778CA06BA46675749B9AA1477C", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "78C0BB77C5BBB6";
		ozmmsc.serviceprovider = "787C68";
		ozmmsc.URL = "9FBFBC738D8184C4B1B8B27644615E7E7977";
		ozmmsc.wapgw = "6D898136888B928A7A7C887B386C66";
		ozmmsc.gprsapn = "A2C2B26D86988B8AB7AFC8";
		ozmmsc.gprslogin = "A7BBB8439483C5C3B9B87DA977";
		ozmmsc.gprspass = "A7BBB8";
		mmscList.Add("7CC6CAC8749493227266878567", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "78C0BB77C5BBB6";
		ozmmsc.serviceprovider = "86B9AD";
		ozmmsc.URL = "9FBFBC738D8184C4B1B8B276729E953E757775BFBDB87BC8A9C668BEAF";
		ozmmsc.wapgw = "6C88803587888D89797B8B7A38656C";
		ozmmsc.gprsapn = "A8BCBF35C6C4BE89A9BD";
		ozmmsc.gprslogin = "A4B8BB";
		ozmmsc.gprspass = "A4B8BB";
		mmscList.Add("7CC6CAC874949322726695C2AC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DC5C07CCAC0BB";
		ozmmsc.serviceprovider = "907D9A77BAC0C6C1";
		ozmmsc.URL = "A4C4C178928689C9B6BDB77B7C62A2847B71B7BC83ABC585C0C07ACBBDB0CECA87BDC4C9";
		ozmmsc.wapgw = "667B77308282868473747E75325F61";
		ozmmsc.gprsapn = "9DBAB975BFBEC7";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CC6CAC87494932272669A8194C4B76BB6A8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7EC6C17DCBC1BC";
		ozmmsc.serviceprovider = "B1B6BA6E87CAC4CBB1";
		ozmmsc.URL = "A5C5C27993878ACFAFB7B6C737A3A389487DB1C4BBBDBBC5B58A6ACA";
		ozmmsc.wapgw = "6C7F7D34868E8D88777B8379366863";
		ozmmsc.gprsapn = "A7BBBE";
		ozmmsc.gprslogin = "B4B2BE49CDBDC7C2BCB4C3B53797AA";
		ozmmsc.gprspass = "B4B2BE";
		mmscList.Add("7CC6CAC8749493227266BAB9B3BA8374B3B1BC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7AC2BD79C7BDB8";
		ozmmsc.serviceprovider = "8DB2B66A87";
		ozmmsc.URL = "A1C1BE758F8386C6B3BAB47879979E774833A9C8";
		ozmmsc.wapgw = "6F8B82388A8A8E8C7B80867D3A6C70";
		ozmmsc.gprsapn = "A7C0C36FCCC7C1D279C0BBBB6F6965788F";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CC6CAC87494932272669AB9B3BA87", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7ABBBD77CBB4C4B9";
		ozmmsc.serviceprovider = "85ADBC67C3C076AFAEB8B5B569A4A4";
		ozmmsc.URL = "A0C0BD748E8285897E787E7A3A695F4448327C8380B3BAC5";
		ozmmsc.wapgw = "6783793083878C8473778175336267";
		ozmmsc.gprsapn = "A3B7BA30BFB2C7B9B2B1";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7DC0CBC7798CA063637566A1A8C8B871B763AC6BB6ACB3B575C7", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "89BAB564C1BBB6";
		ozmmsc.serviceprovider = "7ABABB70C2C6BA7796B4BCA9719991";
		ozmmsc.URL = "9FBFBC738D8184C4B1B8B279319D9D834266B5C5BDB4C0B676C8728A84768584";
		ozmmsc.wapgw = "6E837F388C8E8E8C7B7C877D3A6D69";
		ozmmsc.gprsapn = "ABBFC2";
		ozmmsc.gprslogin = "A4B8BB";
		ozmmsc.gprspass = "A4B8BB";
		mmscList.Add("8DC0C4B570949322726689C3BAC2C476AF63A771B1A8B5B963", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8FC0BB6AC7C1BC";
		ozmmsc.serviceprovider = "8CC3AF77C0BD7BAF99";
		ozmmsc.URL = "A5C5C27993878AD4ABBB83BB76A964858C6ABABFBB79C4C68894398684";
		ozmmsc.wapgw = "6B857E35898790897A7D8A7A396966";
		ozmmsc.gprsapn = "A8BCBF";
		ozmmsc.gprslogin = "AABEC1";
		ozmmsc.gprspass = "AABEC1";
		mmscList.Add("8DC0C4B570949322726695C6A8C3BC676A95A4", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "91C2BD6CC9C3BE";
		ozmmsc.serviceprovider = "95C2B46CC1C9CBC46C9FA6";
		ozmmsc.URL = "A7C7C47B95898CCCC1B9CBB9789D9C817D3AC1BFCAC3C0BEC4D13AC5C1C1";
		ozmmsc.wapgw = "6D8980368A8A8A8A7A80857B3A6866";
		ozmmsc.gprsapn = "A9BDC036BBC6C8CAAEC282BF77";
		ozmmsc.gprslogin = "ACC0C339BEC9CBCDB1C585C27A";
		ozmmsc.gprspass = "A2C2BE79C0D2";
		mmscList.Add("8DC0C4B57094932272669CC3ABB6BB71B8A8755493", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "92B9B27CC6B8C7";
		ozmmsc.serviceprovider = "89BFAF71BEC6C8C1";
		ozmmsc.URL = "A4C4C1789286898E797D827E3E6763454B397988867E80C3BACE6B";
		ozmmsc.wapgw = "6B7D7D33868A898776798278366366";
		ozmmsc.gprsapn = "A67AB3358E84";
		ozmmsc.gprslogin = "A9BDC0";
		ozmmsc.gprspass = "A9BDC0";
		mmscList.Add("91BABCC8708C9F22726693C3A9BEBB71B8A8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "94BBB47EC8BAC97E";
		ozmmsc.serviceprovider = "94BBBD6BCAC1CBCCB0";
		ozmmsc.URL = "A6C6C37A94888BCBB8BF84C573A598878379BBBE85C2C1C67DD378918B7D8C8B";
		// This wapgw value is two characters shorter than most; as with the others, nothing here
		// checks its length.
		ozmmsc.wapgw = "6F827D3A8A8A8A8E7C7C847F3E6D";
		ozmmsc.gprsapn = "AB857C77C7CC";
		ozmmsc.gprslogin = "ABBFC2";
		ozmmsc.gprspass = "ABBFC2";
		mmscList.Add("91BABCC8708C9F22637566AAB0C3B672B2B2C367", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87BCB27ABD";
		ozmmsc.serviceprovider = "93C4B26FC1C1CDCE8EC0BDB66E9A";
		ozmmsc.URL = "A8C8C57C968A8D918480868243676C4754";
		ozmmsc.wapgw = "6C867E35878790897879867A376469";
		ozmmsc.gprsapn = "A8BCBF35CAC6BABEADAFC2BA3597A381";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("82B9B8C2634B612296B6A7B7ACBBC4708BB5BA67A6A8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "93C6BA2CA8BCCCCBAE";
		ozmmsc.serviceprovider = "84BDB278CBC27EA7A09B";
		ozmmsc.URL = "A8C8C57C968A8D91868086824271674A4F3E7D8C8C7E8F8D82923C88C2BCD1BE";
		ozmmsc.wapgw = "6F8B81388B8F948C7C7E887D3A6769";
		ozmmsc.gprsapn = "B5C9C638BEC2BDCABAB3C9BB389AA684";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EC3C0744E8CA06DA46675748BBEB66EB9AA75499794", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CBFB325A1B5C5C4A7";
		ozmmsc.serviceprovider = "7DB6AB71C4BB77A09994";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA7FAE6E939E817D33B4BF8C7A7F867A8772BFC1AB";
		ozmmsc.wapgw = "6D897F36898D928A7A7C867B386567";
		ozmmsc.gprsapn = "ACC0C469C8";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EC3C0744E8CA06DA46675748BBEB66EB9AA754997946778788670", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7EB1BB6FC4B8BEC1BCB2";
		ozmmsc.serviceprovider = "7D9BA14DA4";
		ozmmsc.URL = "A4C4C1789286898D827C827E3E6D63474C367F86CCABC4";
		ozmmsc.wapgw = "728E843B8E92978F7E818C803D6A71";
		ozmmsc.gprsapn = "9896A2";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7DB2C5BB6E8C9667B6AE66836796A0568F8F", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "79ACB66ABFB3B9BCB7AD";
		ozmmsc.serviceprovider = "7EBDA970B8B7C3A7ACB4BDAD";
		ozmmsc.URL = "9FBFBC738D8184C4B1B87DAF73A3A5827A31B4B7C474BFB6BACC6FB5C0B984BFC0BE";
		ozmmsc.wapgw = "7085813A8D8D968E7D7E897F3C696B";
		ozmmsc.gprsapn = "A7C4BE79CF";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7DB2C5BB6E8C9667B6AE6683679CC763B7A8BA7094AFB6BE67", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7CBCB674C2B6C0BA";
		ozmmsc.serviceprovider = "88998B25";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA7FB971936075857276B7C1";
		ozmmsc.wapgw = "718380398B8F958D7E7F8F7E3B7069";
		ozmmsc.gprsapn = "ACC0C339BEC9C9CEB9AFC0B178A7AE818839B1C9C57BB7C8";
		ozmmsc.gprslogin = "A6BABD32B8C188927677";
		ozmmsc.gprspass = "A6BABD32B8C188927677";
		mmscList.Add("7EC0C3C36F8D9B63637566A3939675", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "97BAC072D7D1C4CDAF";
		ozmmsc.serviceprovider = "85BEB976D1C1CB81A298A6";
		ozmmsc.URL = "A9C9C67D978B8EC6C6BFCBB7809BAE7F4C71B9C3C3C3BBC780C37CC784C6C48BD0BACED1BE728F8E4A7ACEC5";
		ozmmsc.wapgw = "708382388A8B928C7D7C8B7D3A6768";
		ozmmsc.gprsapn = "A3CABF7CBFCCBDD2B07ABAB871A0AB7C8738C3BE";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("91B6C5B97CA0976EA46675748BBEBC6BBEA8C122989094", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DB7BB65BDC1BB";
		ozmmsc.serviceprovider = "79BFBD69C0BCCA787466BCB26A966B3A";
		ozmmsc.URL = "A0C0BD748E8285C5B2B97EB56D97963F7873B481C6A77CB5B6C477B47CB7C5C6C8";
		ozmmsc.wapgw = "718482398B8F958D7D83897E3D6B68";
		ozmmsc.gprsapn = "ACC0C3";
		ozmmsc.gprslogin = "A5B9BC";
		ozmmsc.gprspass = "A5B9BC";
		mmscList.Add("90BCC9B56B999722726687C7BBBAC16BBE638422B0B0ADB53C7D", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EB8BC66BEC2BC";
		ozmmsc.serviceprovider = "83928B53A8";
		ozmmsc.URL = "A1C1BE758F8386C6B3BAB4843D62624445";
		ozmmsc.wapgw = "6C887E35888C9189787A837A376564";
		ozmmsc.gprsapn = "A8BCBF35C1BBBAC9BB77C8AD";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("90BCC9B56B9997227266909988A3A8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "91BBBF69C1C5BF";
		ozmmsc.serviceprovider = "87C9B67ECBCBBBCE";
		ozmmsc.URL = "A4C4C178928689C9B6BD82B8819EAB888D69BD85C3AFC5";
		ozmmsc.wapgw = "7186823B8D8D8F8F7E8089803D6B6A";
		ozmmsc.gprsapn = "AEC2C53BC1C6D4CAB1B487B57CA7688F7F";
		ozmmsc.gprslogin = "A0BAC271BBBC";
		ozmmsc.gprspass = "A9BDC0";
		mmscList.Add("90BCC9B56B999722726691CDB0CBC876ABB5", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "96C0C46EC6CAC4";
		ozmmsc.serviceprovider = "8CCEBB83D0D0C0D3";
		ozmmsc.URL = "A9C9C67D978B8ECEBBC287BD86A3B08D926EC28AC8B4CA";
		ozmmsc.wapgw = "7186823B8D8D8F8F7E8089803D6B6A";
		ozmmsc.gprsapn = "AEC2C53BC8D5C8D7C1C3BAC43BA89F8E";
		ozmmsc.gprslogin = "AEC2C5";
		ozmmsc.gprspass = "AEC2C5";
		mmscList.Add("90BCC9B56B999722726691CDB0CBC876ABB5752ABA7970", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CB6BA64BCC0BA";
		ozmmsc.serviceprovider = "8C988B";
		ozmmsc.URL = "9FBFBC738D8184C4B1B8B2823B60604243";
		ozmmsc.wapgw = "6C887E35888C9189787A837A376564";
		ozmmsc.gprsapn = "A8BCBF35CCC3BC89BDAA";
		ozmmsc.gprslogin = "A4B8BB";
		ozmmsc.gprspass = "ACB8AB";
		mmscList.Add("90BCC9B56B99972272669BA18A", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "86AFBF7CBFB6";
		ozmmsc.serviceprovider = "7CB7BF6B76A1AE";
		ozmmsc.URL = "A2C2BF76908487C7B4BBB5";
		ozmmsc.wapgw = "728E843B8E92978F7F8489803D6A6C";
		ozmmsc.gprsapn = "AEC2C5";
		ozmmsc.gprslogin = "A7BBBE46C3C2CB";
		ozmmsc.gprspass = "A7BBBE";
		mmscList.Add("87B2CBCA6B8C52316388AFC8AC75A158", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "86AFBF7CBFB6";
		ozmmsc.serviceprovider = "869B9F269DA8A5";
		ozmmsc.URL = "A2C2BF76908487C7B4BBB57972A0A741837C78C2C0BBB2";
		ozmmsc.wapgw = "7386843B8D95928F7E8890803F6A6B";
		ozmmsc.gprsapn = "AEC2C53BC9C9D38FBAC5";
		ozmmsc.gprslogin = "A7BBBE";
		ozmmsc.gprspass = "A7BBBE";
		mmscList.Add("87B2CBCA6B8C5231639293A8679CA84F", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "84ADBD7ABDB4";
		ozmmsc.serviceprovider = "8CB1B56986";
		ozmmsc.URL = "A0C0BD748E8285C5B2B9B37778969D764732B3C9";
		ozmmsc.wapgw = "6F8B82388A8A8E8C7B80867D3A6A6F";
		ozmmsc.gprsapn = "ABBFC238CEBEC8C37D7AC2C5";
		ozmmsc.gprslogin = "AFADB9";
		ozmmsc.gprspass = "AFADB9";
		mmscList.Add("87B2CBCA6B8C5231639AABC0AC87", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "83B0AA64C1C1C3";
		ozmmsc.serviceprovider = "849F8B";
		ozmmsc.URL = "9FBFBC738D8184C4B1B889803368683F8170B981";
		ozmmsc.wapgw = "6F8B81388B8F948C7B7C8A7D3B676A";
		ozmmsc.gprsapn = "ABBFC238C7CDBFD2BAC1B9B7389AA6844976AF";
		ozmmsc.gprslogin = "A4BFAB77C2C7B8BF";
		ozmmsc.gprspass = "";
		mmscList.Add("87B6B9B5709AA022726693A88A", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "82ADB665BDB6B7";
		ozmmsc.serviceprovider = "7BADAB70B9737C789CAFC2AE7096A484";
		ozmmsc.URL = "A0C0BD748E8285C5B2B9B3";
		// This wapgw and gprsapn pair, with empty credentials, recurs unchanged in many later
		// records under different countries and keys. Changing that endpoint means editing every
		// one of those blocks.
		ozmmsc.wapgw = "7186823B8D8E8F8F7E7F8E803D6D6E";
		ozmmsc.gprsapn = "AECABE81C6C9C4C5B7B0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("85B2C4B56B8E9322726689B5A9C1BA227063AC6BB6ACB3B575C7", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "85B0B968C0B9BA";
		ozmmsc.serviceprovider = "7FB8B370BABBC5";
		ozmmsc.URL = "A3C3C077918588C8B5AC81B0709B9D777D73B4B7C1AAB9B8AD886AC3BD79CCBBC9C5C2BAC07A4482827A";
		ozmmsc.wapgw = "6D877F368888908A797A8B7B386667";
		ozmmsc.gprsapn = "B3B1BD36BCC0C1C5ACAFC0B769A2967E7C6979BAC4B7";
		ozmmsc.gprslogin = "B2B0BC7CCABBCB";
		ozmmsc.gprspass = "B2B0BC378AC0BAC8";
		mmscList.Add("85B2C4B56B8E932272668ABDAEBEB867B6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87B9AA7274";
		ozmmsc.serviceprovider = "86ADC076B5C6";
		ozmmsc.URL = "A0C0BD748E8285897574817B3C5F63454532788980B9B2C4BFC369C5C076C3C0C7";
		ozmmsc.wapgw = "6F8480398C8C958D7E81877E3B6971";
		ozmmsc.gprsapn = "ACC0C339C9BBD4D1ADC085B37AA5668789";
		ozmmsc.gprslogin = "ACB1BC78";
		ozmmsc.gprspass = "ACB1BC78";
		mmscList.Add("8ABEB8C2224B612291A7BDC6A8C8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CBEAF7779";
		ozmmsc.serviceprovider = "8CBEAF7779A5CABFB3B7BA";
		ozmmsc.URL = "A5C5C27993878ACAB7BEB87C78A397848778AEC1C2B080C6BB963A86827E8C87C6BECBBA";
		ozmmsc.wapgw = "6783793083878C8475748175326264";
		ozmmsc.gprsapn = "A3B7BA";
		ozmmsc.gprslogin = "AABEC1";
		ozmmsc.gprspass = "AABEC1";
		mmscList.Add("8ABEB8C2224B612292B3A7C267A2C464B3AFBA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EC4C47CC0BFCE";
		ozmmsc.serviceprovider = "8EB6C47CC07CB3C6BAB4BCC17A";
		ozmmsc.URL = "A9C9C67D978B8ECEBBC2938A3D6A6C49";
		ozmmsc.wapgw = "6A7F7B3486868E88777B8779366863";
		ozmmsc.gprsapn = "87BBBE6FB7C2";
		ozmmsc.gprslogin = "97BEB672";
		ozmmsc.gprspass = "97BEB672";
		mmscList.Add("88C0C9C3658EA122726693B5B9C4B8229EA8C167A7B6B4", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DC3C37BBFBECD";
		ozmmsc.serviceprovider = "8DB9B5757CAFC3CCB2B1C7BE";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC186BE719DA28D82787DC8BA888D8A89973BC6C2C2";
		ozmmsc.wapgw = "6C817D368887928A797A8C7B38656E";
		ozmmsc.gprsapn = "A9BDC036C5BCBEC5BDAFC07B7596";
		ozmmsc.gprslogin = "8D999555A9A8B1";
		ozmmsc.gprspass = "8D999555A9A8B1";
		mmscList.Add("88C0C9C3658EA122726693B9ABBE7556AFAFBA65B3B4", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "82C3C47AC5BC7EC1BBB2789971ABB37E847BC5C4C7AF";
		ozmmsc.serviceprovider = "829C7159CBBDC7CCB2";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC186B374A6A87B8678B489BBAF84BDBECC7FBC84BFCDCED0";
		ozmmsc.wapgw = "708C85398D8C8F8D7C828D7E3B6C69";
		ozmmsc.gprsapn = "ACC0C339BDC2CACEAEB6C3B5399A99";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7DC0CAC26B8C5263B1AA669CACC7CF67B1B2CB6BB2A8677F22968F729EC3B8B0B267", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FC0C177C2B97BBEB8AF75966EA8B07B8178C2C1C4AC";
		ozmmsc.serviceprovider = "82A39D579EAC";
		ozmmsc.URL = "A5C5C27993878ACAB7BE83B579A8A9447F7BBBC6BBBF80B9AF8B76C3C57BD2B9C9B6C6BA";
		ozmmsc.wapgw = "667B77308282868473748175326060";
		ozmmsc.gprsapn = "A3B7BA30B7C3C3C4A8B87CA963";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7DC0CAC26B8C5263B1AA669CACC7CF67B1B2CB6BB2A8677F229999A19F99AA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "81C2C379C4BB7DC0BAB1779870AAB27D837AC4C3C6AE";
		ozmmsc.serviceprovider = "8CC2B274CE7AB1C4B8B2C2BF78588B8A8C7EB9BF";
		ozmmsc.URL = "A7C7C47B95898CCCB9C0BA7E3B6E6D858B6DB7CD86B0C3C67FCB78CB83C5BECAC0C1BD";
		ozmmsc.wapgw = "728E843B8E92978F7E858A803D6B6B";
		ozmmsc.gprsapn = "AEC4B476D0C9CCD4";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7DC0CAC26B8C5263B1AA669CACC7CF67B1B2CB6BB2A8677F22A1B6B4BAC7769BAB6EBBBC71BE7C9ABFBB83A6B6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7BBCB66ECBBDB8";
		ozmmsc.serviceprovider = "7EBBBE6AC1";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA7FB774A89B7E4468B7C180A9BD82BDBD77C8BAADCBC784BAC1C6";
		ozmmsc.wapgw = "6781793082838B847374857532605F";
		ozmmsc.gprsapn = "A3B7BA30BFC0CABFAF72B1B66F5D917E";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7DC0C3BD7894932272668BC2BBBAC1", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87B0BB7A";
		ozmmsc.serviceprovider = "80A39827A4C5BBC4B4AE";
		ozmmsc.URL = "A3C3C077918588C8B5BC81B17BA062807976BD84BBB9C2C87BC774C7B3";
		ozmmsc.wapgw = "6C887E35888C91897879877A386764";
		ozmmsc.gprsapn = "A0C3B87EB8C6";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("87B2C6C7225A5247979266A1B6B7BE6EAF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "92B2B76AC3";
		ozmmsc.serviceprovider = "8CAEAC66BBC3C5";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA7FBD66949378857376B7C1B47D";
		ozmmsc.wapgw = "728E843B8E92978F7E8289803E716E";
		ozmmsc.gprsapn = "AEC2C5";
		ozmmsc.gprslogin = "B0AEBA";
		ozmmsc.gprspass = "B0AEBA";
		mmscList.Add("94B6C4B9704B612296A7A8B5ADC4C3", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DB2C06AC0CDBCD6";
		ozmmsc.serviceprovider = "8DB6C07CC8C6BCC9";
		ozmmsc.URL = "A5C5C27993878ACAB7BE";
		ozmmsc.wapgw = "718B833A8C8C948E7E878A7F3C6970";
		ozmmsc.gprsapn = "ADC1C4";
		ozmmsc.gprslogin = "AABEC1";
		ozmmsc.gprspass = "AABEC1";
		mmscList.Add("8BB2C9B569A0937B637566A4ACC7C871B8A4C1", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "89AEBC66BCC9B8D2";
		ozmmsc.serviceprovider = "8D969154";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA";
		ozmmsc.wapgw = "7085813A8C8C948E7D7F8F7F3C6A6B";
		ozmmsc.gprsapn = "ADC1C43AD0C4C5CF7BBED1";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8BB2C9B569A0937B637566A8909CA4", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FBEB16BC8C2BD7E";
		ozmmsc.serviceprovider = "7F9F922AA7C8BEC7B7";
		ozmmsc.URL = "A6C6C37A94888B8F84818480406E654D50387F8B87868B887F8F";
		ozmmsc.wapgw = "687D79328484868675778077346361";
		ozmmsc.gprsapn = "A5B9BC";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CBDB9B570949322637566959498754FB9A5BE6E", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "79B8AB65C2BCB7";
		ozmmsc.serviceprovider = "8EBBAD65BAC2C4BD6587BCAB659F9A72";
		ozmmsc.URL = "A0C0BD748E8285C5B2B9B3777AA095727B73B5B87FA7B9";
		ozmmsc.wapgw = "7186823B8D8C8F8F7E7F92803D6A6C";
		ozmmsc.gprsapn = "B7BBB379CAC9D2";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CBDB9B57094932272669CC3ABB6BB71B8A87543B0A9A8BE6BB5", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "92B8AF77BDB9";
		ozmmsc.serviceprovider = "8AA59C29AEBFBCCBAEAC";
		ozmmsc.URL = "A5C5C27993878ACABEB983BB76A999458D6EBECEC2B0C6CA7DC976C981";
		ozmmsc.wapgw = "6B807C35888889897879837A38676C";
		ozmmsc.gprsapn = "B4B4B873C6C6C2D376B6C7BA3597A3428D6E";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("90B8B8C2668C523163939AA267AABC63B8A7B6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8AC8C76CC4CE";
		ozmmsc.serviceprovider = "8CA79338B1C9C1C0B2BCC5B5";
		ozmmsc.URL = "A7C7C47B95898C90838385803B6866484C3B7C8A8A7E";
		ozmmsc.wapgw = "718B873A8C8B8E8E7D7E887F3C6F6E";
		ozmmsc.gprsapn = "ADC1C4";
		ozmmsc.gprslogin = "A0C1BE84D2BBD6";
		ozmmsc.gprspass = "AEC1BC74C9BF";
		mmscList.Add("86C6CEB56B9F523163939A9774ABC466ABA9C470A9", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "83C1C065BDC7";
		ozmmsc.serviceprovider = "85A08C31AAC2BAB9ABB5BEAE";
		ozmmsc.URL = "A0C0BD748E8285897C7C7E7934615F41453475838377";
		ozmmsc.wapgw = "718B873A8C8B8E8E7D7E887F3C6F6E";
		ozmmsc.gprsapn = "B0C4C4";
		ozmmsc.gprslogin = "99BAB77DCBB4CF";
		ozmmsc.gprspass = "A7BAB56DC2B8";
		mmscList.Add("86C6CEB56B9F523163939A9774ABC466ABA9C470A9676FC6347D", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "86C4C368C0CA";
		ozmmsc.serviceprovider = "B2B0C068C5BFD2BC";
		ozmmsc.URL = "A3C3C077918588BCABBDBCBB7562AB758C68B8BFCDAA7EB8BBC7";
		ozmmsc.wapgw = "69857F3285858C86757B8377346765";
		ozmmsc.gprsapn = "A5B9BC32CBB4CAB9B3AFC9AA3294A07E";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("86C6CEB56B9F523163BDA7C8A8C3BE7BAB", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87B6C47CC27CA8D4BAB0C7B680";
		ozmmsc.serviceprovider = "87B6C47CC2CFC481A2B4C5B770A9A73A65609D";
		ozmmsc.URL = "A9C9C67D978B8ECEBBC2BC80849BAA48847C7FC9C7C285D2B3D072C8B9";
		ozmmsc.wapgw = "6D807E35878B8E89787C857A38646A";
		ozmmsc.gprsapn = "A8BCBF";
		ozmmsc.gprslogin = "AEC2C5";
		ozmmsc.gprspass = "AEC2C5";
		mmscList.Add("81B2C9C3674B7B75AFA7B4B8BA75842290A4C771A9BAAC7056B9B3B7B4C3C3678D55A3", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7CABB971B7719DC9AFA5BCAB75";
		ozmmsc.serviceprovider = "818B934E7F98A7A3";
		ozmmsc.URL = "9EBEBB728C8083C3B0B7B1756D909B7B4168B4";
		ozmmsc.wapgw = "6D827E37898A8D8B7A7B857C396767";
		ozmmsc.gprsapn = "AABEC137C0C8CDD078B1C4";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81B2C9C3674B7B75AFA7B4B8BA7584229584A14E718E9A9D", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7CBDB37CC0C2C5BC";
		ozmmsc.serviceprovider = "7EB0AE73BC76BAC9AC69AAB57999A0798B7A";
		ozmmsc.URL = "A3C3C077918588C8B5BCB6";
		// This record repeats the same recurring wapgw and gprsapn pair and the same URL as other
		// members of that group. Only country, serviceprovider and key set it apart.
		ozmmsc.wapgw = "7186823B8D8E8F8F7E7F8E803D6D6E";
		ozmmsc.gprsapn = "AECABE81C6C9C4C5B7B0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CBFBEC96B979E6363756697A8B7C1676AA4C366649EB0C267C0ACC5C4", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DBEB47DC1C3C6BD";
		ozmmsc.serviceprovider = "80B9B471BBBCC6";
		ozmmsc.URL = "A4C4C178928689C9B6AD82B1719C9E787E74B5B8C2ABBAB9AE896BC4BE7ACDBCCAC6C3BBC17B4583837B";
		ozmmsc.wapgw = "6D877F368888908A797A8B7B386667";
		ozmmsc.gprsapn = "B3B1BD36BCC0C1C5ACAFC0C073A396437C77B8";
		ozmmsc.gprslogin = "B3B1BD7BC3C5BB";
		ozmmsc.gprspass = "B3B1BD388DCAC5CAAA";
		mmscList.Add("7CBFBEC96B979E6363756698B0BCBE65AFAF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "80C5B770C9CEC6CDAD";
		ozmmsc.serviceprovider = "8FB8C27ECAC8BECB6C";
		ozmmsc.URL = "A7C7C47B95898CCCB9C085C070AAAB878A6CBA88BBBCC188";
		ozmmsc.wapgw = "678179308283898473748575326260";
		ozmmsc.gprsapn = "A3B7BA";
		ozmmsc.gprslogin = "ACC0C3";
		ozmmsc.gprspass = "ACC0C3";
		mmscList.Add("7CC3BEB9709F9B70A466757497BAC775B9B1B66E64", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "83C3B377BCC07BADB9B7CEBC6EA99F77";
		ozmmsc.serviceprovider = "93BABC7279A6C0D1C1BAC7B9";
		ozmmsc.URL = "A5C5C27993878ACAB7BE83C472A49F448A6F7BC5C3BEB5";
		ozmmsc.wapgw = "728C843B8D8E8F8F7E8089803D6B70";
		ozmmsc.gprsapn = "AEC2C5";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("81C3BCC265935252B2B2BFC2ACC8BE636A727558ADB5B07050B9BBC9C0C6C1", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "80C5B770C9CEC6CDAD";
		ozmmsc.serviceprovider = "82A7992BA8C9D3C8B8";
		ozmmsc.URL = "A7C7C47B95898CCCB9C085B37FA1A5879274BA88BBBCC187B1D03A";
		ozmmsc.wapgw = "6A847A3385898887787C8678376662";
		ozmmsc.gprsapn = "A6BABD33B8C8C0C6B5BDBAB63395A17F4466BA";
		ozmmsc.gprslogin = "A2C7B978C8CD";
		ozmmsc.gprspass = "A2C7B978C8CD969885";
		mmscList.Add("7CC3BEB9709F9B70A46675748AA99E2297B2CB6BB0", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EB9C574C1CDCAC1BBB2CB714DA7AD828978B4CE";
		ozmmsc.serviceprovider = "95A8A42C9FA3A7B09D979D";
		ozmmsc.URL = "A8C8C57C968A8DD5C1C1C5BE7F679A8D823AB0C9";
		ozmmsc.wapgw = "6F8B81388B8F948C7B7E8A7D3A6A6F";
		ozmmsc.gprsapn = "ABBFC238CFCDCF8CACBA";
		ozmmsc.gprslogin = "ADC1C481CFC0D0";
		ozmmsc.gprspass = "ADC1C43D8E8E";
		mmscList.Add("89B6CBBC679D9E63B1AAB97488C3C96BB6AFBA75647667A556A76795999DA6978F47", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8BB3B26FBEC8CAC7AC";
		ozmmsc.serviceprovider = "81C1C277C9BFCBCC";
		ozmmsc.URL = "A6C6C37A94888B8F84818480406E654D50387F8B87868B887F8F";
		ozmmsc.wapgw = "687D79328484868675778077346361";
		ozmmsc.gprsapn = "A5B9BC";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("88B2BAB9669AA06BA46675748AC4C86FB9A9C470", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8BB3B26FBEC8CAC7AC6C";
		ozmmsc.serviceprovider = "8BC1B173C7BAC7";
		ozmmsc.URL = "A6C6C37A94888BCBB8BF84BC7999A0847C757BBCC6B981C5BA";
		ozmmsc.wapgw = "67817A3184888785757A8476356267";
		ozmmsc.gprsapn = "A4B8BB";
		ozmmsc.gprslogin = "ABBFC2";
		ozmmsc.gprspass = "ABBFC2";
		mmscList.Add("88B2BAB9669AA06BA466668367A2C464B3B0B66D", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8BC1C96BC7BBC5CFC0B1";
		ozmmsc.serviceprovider = "94C1B36BBDC8C9";
		ozmmsc.URL = "A6C6C37A94888BCBB8BF84C577659A864977C7";
		ozmmsc.wapgw = "6D827E378B888C8B7A7F8C7C39676A";
		ozmmsc.gprsapn = "AABEC1";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("88C0D1B56F8D9B73B8AB668367ABC466ABA6C46F", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "80B5AB73B6";
		ozmmsc.serviceprovider = "8CBDAB68BABAC6C787B9B6AF6793";
		ozmmsc.URL = "A1C1BE758F83868A7D797F7B3C6065404D";
		ozmmsc.wapgw = "6C867E35878790897879867A376469";
		ozmmsc.gprsapn = "A8BCBF35CAC6BABEADAFC2BA3597A381";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("82B9B8C2634B612296B6A7B7ACBBC4708BB5BA67A6A86778788670", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "86AFB977";
		ozmmsc.serviceprovider = "79B6A874C1";
		ozmmsc.URL = "9EBEBB728C8083CAACB1BEAC74A45E827874BBBDB4B8BE7FB4C275";
		ozmmsc.wapgw = "6B7E7D3385868D8778778678356263";
		ozmmsc.gprsapn = "A6BABD33C9BDC487B6AC";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8BB6C9C9225A5245AFA7B8C3", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DC7BD6FB7";
		ozmmsc.serviceprovider = "8DC7BD6FB7C9BDC6";
		ozmmsc.URL = "A2C2BF76908487C7C0B5BFBE34A6AC858067BDBABF76B2C3B888";
		ozmmsc.wapgw = "69837B328485868675768577346167";
		ozmmsc.gprsapn = "A5B9BC32C7CCC8C1A6BAB5B53294A07E";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8ECAC9BD634B612296BFB8BDA8C9BA6E", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "84B2B173B8C4BD7B";
		ozmmsc.serviceprovider = "8EB8B970C5C4";
		ozmmsc.URL = "A3C3C077918588C8B5BC81BF70A19D42817A79C9B9BBC6C1B1CE7A83BDB7CC";
		ozmmsc.wapgw = "6F8281378A8E928B7B7E8D7C3B6666";
		ozmmsc.gprsapn = "AABEC137CCC1C8C678B4C8";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("84B4BCC063999622637566A7B0C2BE70B8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DB5B46DD17BB1A19F7A789474A2A77A";
		ozmmsc.serviceprovider = "83A89E";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC186C86DA9677C91797DC9BEC28F92818F3E";
		ozmmsc.wapgw = "6A867C33868A8F8776808A78356265";
		ozmmsc.gprsapn = "9CC1B772C2C7";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("88B2BAB5774B854395726697AFBEC3636A7275459894", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "83ABAA63C771A79795706E8A6A989D70";
		ozmmsc.serviceprovider = "7EBFBB65BABAC7C5B164A2AC6E94927E80";
		ozmmsc.URL = "9EBEBB728C808387737281773060643D48337F827F747D8176C26FC2AE";
		ozmmsc.wapgw = "6B807C3587898989787A887A376967";
		ozmmsc.gprsapn = "A8BCBF35BFCBCDBEB0B2C6BB75A19577797C78B9C3B6";
		ozmmsc.gprslogin = "9EBFBB65BABAC7C5B1";
		ozmmsc.gprspass = "677C7A36";
		mmscList.Add("88B2BAB5774B854395726697AFBEC3636A72754AB9BBAAB86BC7B6C071A8BBB3AB65C5BE", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88B0B87BB8";
		ozmmsc.serviceprovider = "82BE6C54C6B8C2C7AD";
		ozmmsc.URL = "A3C3C077918588C8B5BCB6";
		ozmmsc.wapgw = "7186823B8D8E8F8F7E8189803E6C73";
		ozmmsc.gprsapn = "A8C4BF7AD0";
		ozmmsc.gprslogin = "A8BCBF7CCABBCB";
		ozmmsc.gprspass = "A8BCBF";
		mmscList.Add("88B2C3C8634B61228AB566A1B6B7BE6EAF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DB5BD80BD";
		ozmmsc.serviceprovider = "87C37159CBBDC7CCB2";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC1BB";
		ozmmsc.wapgw = "7186823B8D8E8F8F7E8189803E6C73";
		ozmmsc.gprsapn = "B3C9B97ACACF";
		ozmmsc.gprslogin = "ADC1C481CFC0D0";
		ozmmsc.gprspass = "ADC1C4";
		mmscList.Add("88B2C3C8634B61228AB566A1B6B7BE6EAF637D787670", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8AB2BA7DBA";
		ozmmsc.serviceprovider = "93C0B26ABFC7C9C26A98A9";
		ozmmsc.URL = "A5C5C27993878ACAB7BE83C4789A977C8977B186B9BABF85BBD038C9B7BED1C4BEC5CB86BB768A";
		ozmmsc.wapgw = "697E7A338585898776778178356265";
		ozmmsc.gprsapn = "A6BABD33CBC3BBBAACB6BFAF3395A17F4472BC";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("88B2C3C8634B612299B5AAB5ADC4C3676A90A9", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DC4B86EB8C8C2BC";
		ozmmsc.serviceprovider = "82BBBB69CCC2";
		ozmmsc.URL = "A3C3C077918588C8B5BCB67D35A1A187466EB6C5B6BEBC83AEC1418C807A8B";
		ozmmsc.wapgw = "6E8A80378A8E938B7A838C7C396767";
		ozmmsc.gprsapn = "AABEC137C0C4CABFBFB783B070";
		ozmmsc.gprslogin = "A8BCBF";
		ozmmsc.gprspass = "";
		mmscList.Add("7DC6C3BB639D9B636375669BB3C4B777B6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FC6BA70BACAC4BE";
		ozmmsc.serviceprovider = "8AC0B072C5ACC0C9";
		ozmmsc.URL = "A5C5C27993878ACAB7BEB87D";
		ozmmsc.wapgw = "667B77308386848473747E75326161";
		ozmmsc.gprsapn = "A3B7BA2FB9C1C6C971B1C2AC6E5D9176";
		ozmmsc.gprslogin = "8AC5B375";
		ozmmsc.gprspass = "8AC5B375";
		mmscList.Add("7DC6C3BB639D9B63637566A1B6B7BE6E9EA8C1", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7EC5B96FB9C9C3BD";
		ozmmsc.serviceprovider = "92B9C369ACBCC6";
		ozmmsc.URL = "A4C4C178928689C9B6BDB77B7E9EAB768D6DB785B7B1";
		ozmmsc.wapgw = "718D833A8D91968E7E808B7F3D6B6C";
		ozmmsc.gprsapn = "ADC1C43AD2C4D4C1C1B3C47F6EA0";
		ozmmsc.gprslogin = "A9BDC0";
		ozmmsc.gprspass = "A9BDC0";
		mmscList.Add("7DC6C3BB639D9B63637566AAB0CBB656AFAF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "80B9B775BE";
		ozmmsc.serviceprovider = "809D8F5BA8789EC5B3B7BA";
		ozmmsc.URL = "A5C5C27993878ACAB7BE83B17597A8857D71B5C4BB79B5C3";
		ozmmsc.wapgw = "678179308283878475747E75345F5F";
		ozmmsc.gprsapn = "A3B7BA30B5BDB5C8B2A7B6B06E945D727F";
		ozmmsc.gprslogin = "A0BDAF7BC8BBC3C6B6B0";
		ozmmsc.gprspass = "A0BDAF7BC8BBC3C6B6B0";
		mmscList.Add("7EB9C0C0674B6122869287A69675986AB3AFBA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "79B2B06EB7";
		ozmmsc.serviceprovider = "8AAFB367B8C0C2BFA6A56E9471A5987B";
		ozmmsc.URL = "9EBEBB728C8083C3B0B77CBB6F9EA5787F30A8BD";
		ozmmsc.wapgw = "6F8981388A8A938C7B7C8E7D3A6868";
		ozmmsc.gprsapn = "ABBFC238CEC6CBD4B4B884B276";
		ozmmsc.gprslogin = "A3B7BA";
		ozmmsc.gprspass = "A3B7BA";
		mmscList.Add("7EB9C0C0674B612297ABB2B9ADC4C36BADA4754FB3BDB0BC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "83B9AF7AB9C3CEBDBB";
		ozmmsc.serviceprovider = "83B9AF7CBDC3";
		ozmmsc.URL = "A4C4C178928689C9B6BD8E85386D66444C3D7B8C";
		ozmmsc.wapgw = "6F8B84388C8D908C7C858B7D3A686F";
		ozmmsc.gprsapn = "ABBFC238C1C2BED2B0B8BB7D6DA6A4";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("82BAB9C66397A663B56675748EBEB776AFAF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "82B4BB79BEBFBA";
		ozmmsc.serviceprovider = "82B4BB6ABCC2C5";
		ozmmsc.URL = "A3C3C077918588C8B5BC81B36CA39779847378B9C3B67EBCB1896AC1BDBDBC85C7BEC9C9";
		ozmmsc.wapgw = "667B77308282858475787E75325F66";
		ozmmsc.gprsapn = "A3B7BA";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("82B6C6C66994932272668DB9B6B8BA6EB6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "83B5BC7ABFC0BB";
		ozmmsc.serviceprovider = "89B1B47CC19AC9C9";
		ozmmsc.URL = "A4C4C178928689C9B6BD82BA699CA97E807BB885BCAF";
		ozmmsc.wapgw = "708C823A8C94938E7E84887F3C6A6F";
		ozmmsc.gprsapn = "ADC1C43AC3C0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("82B6C6C669949322726693B5AEC9BE45B9B0", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "89BFBB6FC7C3C3BD";
		ozmmsc.serviceprovider = "89BFAF719BC6C7";
		ozmmsc.URL = "A4C4C178928689C9B6BD";
		ozmmsc.wapgw = "7085813A8C8C8E8E7D7F887F3C6A69";
		ozmmsc.gprsapn = "ADC1C4";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("88C0C5BB71979B63637566A1B6B7BE45B9B0", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CB1B96DCBCBC3CAAE";
		ozmmsc.serviceprovider = "86B1C47FB9C3";
		ozmmsc.URL = "A4C4C178928689C9B6BD82B769ACAC768536BBCA84BDB6C8C3C76DC9C47AC7C4CB";
		ozmmsc.wapgw = "718483398D8E918D7D7E8F7E3C6A71";
		ozmmsc.gprsapn = "ACC0C3";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8BB2C3B9759F9B70A866757491B6CC79ABAF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EBFBF6CCAB5D0";
		ozmmsc.serviceprovider = "7A9B8D4AA1";
		ozmmsc.URL = "A1C1BE758F8386C6B3BAB478729FA5407773ABB9BEBCC2BCB68668C1BB76CCCD";
		ozmmsc.wapgw = "70827F388A8D8C8C7D808C7D3A6769";
		ozmmsc.gprsapn = "ABBFC2";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("90C3CCBB778CAB22726687A28A9AA1", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "93C4C471CFBAD5";
		ozmmsc.serviceprovider = "7FA0924FA6";
		ozmmsc.URL = "A6C6C37A94888BCBB8BF84B27EA0A4869173B987BABBC086C4D6";
		ozmmsc.wapgw = "6983793284888786777B8577366561";
		ozmmsc.gprsapn = "A5B9BC32B7C7BFC5B4BCB9B53294A07E4379C0";
		ozmmsc.gprslogin = "A1C6B877C7CC";
		ozmmsc.gprspass = "A1C6B877C7CC959784";
		mmscList.Add("90C3CCBB778CAB22726687A28A9AA12272B9872B", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DB2BC6AC6B9";
		ozmmsc.serviceprovider = "80B2B075BE78817DA1B4C7B3759BA9893A56BBCEBFB7";
		ozmmsc.URL = "A5C5C27993878ACAB7BE83C878A49783897FB5C484AEC1C47CCC6A908A7C8AC187B3C1C5";
		ozmmsc.wapgw = "667A77308281848473747E75325F5F";
		ozmmsc.gprsapn = "97BAB532847FB7CDB3A5BCA86F905D72826F73C1B0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8BB2C5B56F8C52316389A7B6B3BA75286A9ABE74A9B3ACC3757494C1C7BDC2", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7CB3B767C8CACB";
		ozmmsc.serviceprovider = "90B3B769C5C2";
		ozmmsc.URL = "A2C2BF76908487C7B4BB80C16B9F96828434ABCE82BBB4C6C1C56BC7C278C5C2C9";
		ozmmsc.wapgw = "718482398B93958D7D83887E3C6F68";
		ozmmsc.gprsapn = "ACC0C339D1BFC9C2BBBA85B284";
		ozmmsc.gprslogin = "A7BBBE";
		ozmmsc.gprspass = "A7BBBE";
		mmscList.Add("7DB6C3B574A0A52272669CB9B3B8C46F", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FBEB970C5BFBCBC";
		ozmmsc.serviceprovider = "7EB0AE73BC76BAC9AC69AAB57999A0798B7A";
		ozmmsc.URL = "A3C3C077918588C8B5BCB6";
		// This record again uses the recurring wapgw and gprsapn pair, and its serviceprovider and
		// URL are the same strings used earlier in that group.
		ozmmsc.wapgw = "7186823B8D8E8F8F7E7F8E803D6D6E";
		ozmmsc.gprsapn = "AECABE81C6C9C4C5B7B0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7FC0C4BD7094956363756697A8B7C1676AA4C366649EB0C267C0ACC5C4", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7EB96A58B6C0CDBAAAB6C36A";
		ozmmsc.serviceprovider = "7CA18F25A5B9C9CCB5B5B2B6";
		ozmmsc.URL = "A1C1BE758F8386C6B3BA7FB3699793857771B782B5B6BB8D82883584";
		ozmmsc.wapgw = "6C7F813488888888787B8579366969";
		ozmmsc.gprsapn = "B1AFBB34BFB9BDBBBAA9BEBA";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("80BD77A76397A863A7B5B874678475459E887552A9B9BABF70B5B3", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "85C7B06EBFC5CBD3BBB176";
		ozmmsc.serviceprovider = "8DC4B078C1BE";
		ozmmsc.URL = "A6C6C37A94888B8F847F84813F686548513A7B8B8B8282CBB4CF80C3B8C1CF88C7BFCC";
		ozmmsc.wapgw = "7186823B8D8C8F8F7E7F89803D6B6A";
		ozmmsc.gprsapn = "B0C7B37BC4C1D6C2BE";
		ozmmsc.gprslogin = "ADC4B078C1BE";
		ozmmsc.gprspass = "ADC4B078C1BE";
		mmscList.Add("82C6B8B86797A177B3AB66747675A474ABB1BC67", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8AB2C07DC2C6C4CEBFB0";
		ozmmsc.serviceprovider = "8CC3AF77C0BD";
		ozmmsc.URL = "A5C5C27993878A8E837E83803E67644750397A8A8A8181CAB3CE7FC2B7C0CE87C6BECB";
		ozmmsc.wapgw = "7186823B8D8C8F8F7E7F89803D6B6A";
		ozmmsc.gprsapn = "B0C7B37BC4C1D6C2BE";
		ozmmsc.gprslogin = "ACC3AF77C0BD";
		ozmmsc.gprspass = "ACC3AF77C0BD";
		mmscList.Add("88B2C9C86B999B73B8AB668367A4C763B8AABA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8BC1BD7ECDBECED0ACC076";
		ozmmsc.serviceprovider = "81B3B176BF79BDCCAF6CADB87C9CA37C8E7D";
		ozmmsc.URL = "A6C6C37A94888BCBB8BFB9";
		ozmmsc.wapgw = "7186823B8D8E8F8F7E7F8E803D6D6E";
		ozmmsc.gprsapn = "AECABE81C6C9C4C5B7B0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("88C0C5C87590A474A4BA667476759863ACAFBA22A5B5AB7059BDB9B7BDB9C9BA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8BB1B769BBB4C2";
		ozmmsc.serviceprovider = "8CB5B073";
		ozmmsc.URL = "A0C0BD748E8285C5B2B97EBD6D98A03F887276";
		ozmmsc.wapgw = "6E8880378989918B7A7C8B7C39676C";
		ozmmsc.gprsapn = "AABEC137CCBDC9D1AFB7BCC17664998587";
		ozmmsc.gprslogin = "ACB5B073";
		ozmmsc.gprspass = "ACB5B073";
		mmscList.Add("8EB6C5B9698C9E2272669ABDAEC4", ozmmsc);

		// This record shares its serviceprovider with the record two blocks up, while country,
		// URL, wapgw and gprsapn all differ. The same serviceprovider string can belong to
		// unrelated records.
		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "91B7C86DC2BEC8CAB0BF76";
		ozmmsc.serviceprovider = "81B3B176BF79BDCCAF6CADB87C9CA37C8E7D";
		ozmmsc.URL = "A6C6C37A94888BCBB8BF84B281AAA4867D73B9BE85BFB692878D3A89";
		ozmmsc.wapgw = "6A7F7B348686888877798279366464";
		ozmmsc.gprsapn = "A7BBBE";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EB6D0B76A909E6EA8B9667476759863ACAFBA22A5B5AB7059BDB9B7BDB9C9BA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DB86957B5BFCCB9A9B5C2";
		ozmmsc.serviceprovider = "7BA08E24A4B8C8CBB4B4B1B5";
		ozmmsc.URL = "A0C0BD748E8285C5B2B97EB2689692847670B681B4B5BA8C81873483";
		ozmmsc.wapgw = "6C7F813488888888787B8579366969";
		ozmmsc.gprsapn = "B1AFBB34BFB9BDBBBAA9BEBA";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("80BD77A76397A863A7B5B874767598568F63A567B6BAB6BE63C0", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DAEB46EC0BDCACDA7B5";
		ozmmsc.serviceprovider = "7BAEAC6EC1C3C57993B6B3B37197";
		ozmmsc.URL = "A1C1BE758F8386C6B3BAB5AC349BA0767B7D76B5C5B7";
		ozmmsc.wapgw = "71868A3A8C8B978E7D7E887F3C6E69";
		ozmmsc.gprsapn = "ADC1C4";
		ozmmsc.gprslogin = "B0AEBA";
		ozmmsc.gprspass = "B0AEBA";
		mmscList.Add("8FB2C1BD6D94A576A4B466836797B664B3AFC4706494B6B26BC0AC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7BC3BE7AC8B6C4C3A8";
		ozmmsc.serviceprovider = "71B3B76BCCBAC67A9AB8B7AC71538883";
		ozmmsc.URL = "A2C2BF76908487CABFBC80C1759794798674AE83C1ADC382ACCE35C3C7BDCBBAC4B2";
		ozmmsc.wapgw = "7085813A8E8B908E7D7E8A7F3C6F69";
		ozmmsc.gprsapn = "ACBDC7718AD1CDC4AEB4C7BF71679C888A";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CC6CAC8748C9E6BA46675747EBAC167C0A8C32297B7ACB16D749CC2", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7BC3BE7AC8B6C4C3A8";
		ozmmsc.serviceprovider = "7B8F9B5A";
		ozmmsc.URL = "A2C2BF76908487CABFBC80C1759794798674AE83C1ADC382ACCE35C3C7BDCBBAC4B2";
		ozmmsc.wapgw = "7085813A8E8B908E7D7E8A7F3C6F69";
		ozmmsc.gprsapn = "ACBDC7718AD1CDC4AEB4C7BF71679C888A";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CC6CAC8748C9E6BA46675748896A556", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "80C8C37FCDBBC9C8AD";
		ozmmsc.serviceprovider = "81809474C2C3D1C0B8";
		ozmmsc.URL = "A7C7C47B95898CCCB9C0BA7E7AA8AC8D8F39B1C9C57BB5CE8A963B88867D";
		ozmmsc.wapgw = "6C867E36888F928A7A83847B386665";
		ozmmsc.gprsapn = "A9BDC0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CC6CAC8748C9E6BA46675748982996BB1ACC963B0", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DC5C07CCAB8C6C5AA";
		ozmmsc.serviceprovider = "8BC0C17DCB77";
		ozmmsc.URL = "A4C4C178928689C9B6BDB77B77A5A98A8C36AEC6C278B2CB8793388583";
		ozmmsc.wapgw = "6B857D35878E91897982837A376564";
		ozmmsc.gprsapn = "A8BCBF";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CC6CAC8748C9E6BA466757496C5C977BD63", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7EC6C17DCBB9C7C6AB";
		ozmmsc.serviceprovider = "91B6BA7CCDCABC";
		ozmmsc.URL = "A5C5C27993878ACAB7BEB87C7D9BA2898E7BAD86B9BABF91868C3988";
		ozmmsc.wapgw = "6A7F7B348685898877788379376868";
		ozmmsc.gprsapn = "AEB3B779CAC7B988B4B5C5";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CC6CAC8748C9E6BA46675749BBAC175BEB5B6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DC5C07CCAB8C6C5AA";
		ozmmsc.serviceprovider = "92B9BF6FC1C5";
		ozmmsc.URL = "A4C4C178928689C9B6BD82C371A79C7E877EB4B9BA78B4C5BA8969CA8B838A878A7F";
		ozmmsc.wapgw = "7284833A8D8E978E7D868B7F3D6E6B";
		ozmmsc.gprsapn = "B6BDC373C5C9CBCDC0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CC6CAC8748C9E6BA46675749DBEC769B3B1", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "77BFBA76C4B2C0BFA4";
		ozmmsc.serviceprovider = "8CB9AB63B8C0C2BB6385A39A";
		ozmmsc.URL = "9EBEBB728C8083C6BBB87CBD719390758270AA7FBDA9BF7EA8CA31BFC3B9C7B6C0AE";
		ozmmsc.wapgw = "7085813A8E8B908E7D7E8A7F3C6F69";
		ozmmsc.gprsapn = "ACBDC7718AD1CDC4AEB4C7BF71679C888A";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CC6CAC8748C9E6BA46675749DC4B963B0B2C36764889CA3", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "84C5BB6FB9C9D3";
		ozmmsc.serviceprovider = "907D9A77BAC0C6C1";
		ozmmsc.URL = "A4C4C178928689C9B6BD82C135A2A4778274B085BDBF80C9B2CD7EC1B6BFCD86C5BDCA";
		ozmmsc.wapgw = "7386843B8D91908F7F818F803D6B6A";
		ozmmsc.gprsapn = "AEC2C5";
		ozmmsc.gprslogin = "A9BDC0";
		ozmmsc.gprspass = "A9BDC0";
		mmscList.Add("83C6C5BB639DAB2272669A8194C4B76BB6A8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "82C3B96DB7C7D1";
		ozmmsc.serviceprovider = "8AAFB974C5C3";
		ozmmsc.URL = "A2C2BF76908487C7B4BBB579769AA680456EBE84";
		ozmmsc.wapgw = "6F8B82388C8B918C7C818A7D3A6969";
		ozmmsc.gprsapn = "ABBFC2";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("83C6C5BB639DAB22726696B5B5C3C470", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "85C6BC70BACAD47D";
		ozmmsc.serviceprovider = "93C0B26ABFC7C9C2";
		ozmmsc.URL = "A5C5C27993878ACAB7BE83C4789A977C8977B186BEC081CAB3CE7FC2B7C0CE87C6BECB";
		ozmmsc.wapgw = "718D823B8F90938F7E8890803D6A6C";
		ozmmsc.gprsapn = "AEC2C53BD3CBC3C2B4BEC7B73BA89F8E";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("83C6C5BB639DAB22637566AAB6B9B668B9B1BA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "89BFB96CC7CDBB";
		ozmmsc.serviceprovider = "89BFB96CBBBCC6C8";
		ozmmsc.URL = "A4C4C178928689C9B6BD82BA77A199787E74B785C2AE80B9BAC87BB880BBC9CACC70";
		ozmmsc.wapgw = "7085813A8C8B8E8E7D7F887F3C6A69";
		ozmmsc.gprsapn = "ADC1C4";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("88C0C3B871A19322726693C3B3B9B867B6AF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87BDB76AC5CBB9";
		ozmmsc.serviceprovider = "90BDC37ABBC1";
		ozmmsc.URL = "A2C2BF76908487C7B4BB81B873A6";
		ozmmsc.wapgw = "69857B3285898E8676788777356366";
		ozmmsc.gprsapn = "A5B9BC32CAC2CECCAAB27EB668";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("88C0C3B871A1932272669CC3BFC9BA6E", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8D9F8A";
		ozmmsc.serviceprovider = "7BB5B76BC9BFB7CA";
		ozmmsc.URL = "A0C0BD748E8285C5B2B9B377679A9F788A70A8C57FA9BCBF";
		// This record has a short country string, a shorter-than-usual wapgw and long login and
		// password values. Each is stored exactly as written, whatever its length.
		ozmmsc.wapgw = "6C807534828A828774728478";
		ozmmsc.gprsapn = "8D8B9730959AA29D98908F99";
		ozmmsc.gprslogin = "8F8D9944979CA49F9A92919B4B818364434796A0";
		ozmmsc.gprspass = "7B95974BA99F97AA76";
		mmscList.Add("90A49874314B756BB1ADBBC0A8C7", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7BBCBF6FBDCAB97AA8B6B66B4894A5758C6AAA";
		ozmmsc.serviceprovider = "7DAFAD72BB75B9C8AB68A9B478989F788A79";
		ozmmsc.URL = "A2C2BF76908487C7B4BBB5";
		ozmmsc.wapgw = "7186823B8D8E8F8F7E7F8E803D6D6E";
		ozmmsc.gprsapn = "AECABE81C6C9C4C5B7B0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CBFCBBD69A09322A4B4AA7489B6C764BFA7B62273678AB164C0AC72B2C2BA679D6BC8B66EB6CFBA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "78B9AC72C5C4B6";
		ozmmsc.serviceprovider = "8A9F89";
		ozmmsc.URL = "9FBFBC738D8184C4B1B87DA9675F9D7D8766";
		ozmmsc.wapgw = "6D897F36898D928A797C857B386A65";
		ozmmsc.gprsapn = "A9BDC0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CBFBBC3749D9322726699A888", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7ABFBF67B6";
		ozmmsc.serviceprovider = "7DB6B16EB8B9C3";
		ozmmsc.URL = "A1C1BE758F8386C6B3AA7FAE6E999B757B71B2B5BFA8B7B6AB8668C1BB77CAB9C7C3C0B8BE7842808078";
		ozmmsc.wapgw = "6D877F368888908A797A8B7B386667";
		ozmmsc.gprsapn = "B3B1BD36BCC0C1C5ACAFC0AE7AAA9776476BBAC4";
		ozmmsc.gprslogin = "B0AEBA66C7C9B9BA";
		ozmmsc.gprspass = "B0AEBA3588B5C9CEA8A8";
		mmscList.Add("7CC3CCB6634B612287AFADBDAABAC1", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "78BDBD65B4";
		ozmmsc.serviceprovider = "8A909C44A5";
		ozmmsc.URL = "9FBFBC738D8184C4B1B87DBB68A491824264BD";
		ozmmsc.wapgw = "6F8187378990938B7B7E857C3B6766";
		ozmmsc.gprsapn = "AABEC137CCBDCFBEBC79B6C5";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CC3CCB6634B6122968B9A9599", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "80CDB57DBDBBC6C9ADBB";
		ozmmsc.serviceprovider = "80CDB57DBEBFC9CB";
		ozmmsc.URL = "A7C7C47B95898CCCB9C085B1859DAA7B8177BA88BBBCC188B3AB58AB977DCDC9CEC7";
		ozmmsc.wapgw = "7085813A8C8B8E8E7E838C7F3D696A";
		ozmmsc.gprsapn = "ADC1C4";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CCBBCC6648C9B6CA4B466836796CF67BCA6BA6EB0", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FCCB47CBCBAC5C8ACBA";
		ozmmsc.serviceprovider = "80B3BA4DBFC5C8";
		ozmmsc.URL = "A6C6C37A94888BCBB8BF84B16BA29A7C87767BBCC6B982C5BCD039CEB4BDC1C7BD";
		ozmmsc.wapgw = "718483398C918F8D7C86887E3B6C6E";
		ozmmsc.gprsapn = "ACC0C3";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7CCBBCC6648C9B6CA4B466836797B66D8DA8C16E", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7EB1BF6AB9BBC9CF";
		ozmmsc.serviceprovider = "9E9DBC6AC1C3BF";
		ozmmsc.URL = "A4C4C178928689C9B6BDB7";
		ozmmsc.wapgw = "7186823B8D8E8F8F7E7F8E803D6D6E";
		ozmmsc.gprsapn = "AECABE81C6C9C4C5B7B0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7DB2C9B6638FA175637566B694C4B76BB6A8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7DB0BE69B8BAC8CE";
		ozmmsc.serviceprovider = "7EB0AE73BC76BAC9AC69AAB57999A0798B7A";
		ozmmsc.URL = "A3C3C077918588C8B5BCB6";
		ozmmsc.wapgw = "7186823B8D8E8F8F7E7F8E803D6D6E";
		ozmmsc.gprsapn = "AECABE81C6C9C4C5B7B0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7DB2C9B6638FA17563756697A8B7C1676AA4C366649EB0C267C0ACC5C4", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FB2C06BBABCCAD06A";
		ozmmsc.serviceprovider = "81BAB572BCBDC7";
		// This URL string is reused unchanged by several records near the end of the table. Each
		// of those records has its own copy, and those copies must be kept in step by hand.
		ozmmsc.URL = "A5C5C27993878ACAB7AE83B2729D9F797F75B6B9C3ACBBBAAF8A6CC5BF7BCEBDCBC7C4BCC27C4684847C";
		ozmmsc.wapgw = "6D877F368888908A797A8B7B386667";
		ozmmsc.gprsapn = "B3B1BD36BCC0C1C5ACAFC0AF69A797767D77BE85B8B9BE";
		ozmmsc.gprslogin = "B4B2BE6BBACABD";
		ozmmsc.gprspass = "B4B2BE398CBABCCFAC";
		mmscList.Add("7DB2C9B6638FA175636675748BBEBC6BADA8C1", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "80B2BB6BC8BCC4BE";
		ozmmsc.serviceprovider = "85B6BA75C89FAEAA";
		ozmmsc.URL = "A5C5C27993878ACAB7BE83B77A68A3857C72B8BD84AEC1C4";
		// Another wapgw value a few characters shorter than usual, stored without change.
		ozmmsc.wapgw = "6783793083878C8475748375345F";
		ozmmsc.gprsapn = "9EAFB36EC1BEC1C9";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7EB2C4B6718F9B636375669CACC1C1719196A2", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7AACB565C2B6BEB8";
		ozmmsc.serviceprovider = "84BAAA6CA7B7C17787A6BC8F567D";
		ozmmsc.URL = "9FBFBC738D8184C4B1B87DB572929984796F74B5BFB27ABCB08570BDBFA9";
		ozmmsc.wapgw = "6E808036898B8E8A7983897B386E6D";
		ozmmsc.gprsapn = "A9BDC0";
		ozmmsc.gprslogin = "A4BAAA6CC7B7C1";
		ozmmsc.gprspass = "A4BAAA6CC7B7C1";
		mmscList.Add("7EB2C4B6718F9B63637566A1B6B7BE56AFAF7545A5B48EA34F", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "82C1B175B8BABA7B";
		ozmmsc.serviceprovider = "7EB0AE73BC76BAC9AC69AAB57999A0798B7A";
		ozmmsc.URL = "A3C3C077918588C8B5BCB6";
		ozmmsc.wapgw = "7186823B8D8E8F8F7E7F8E803D6D6E";
		ozmmsc.gprsapn = "AECABE81C6C9C4C5B7B0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("82C3BCC2638F932263756697A8B7C1676AA4C366649EB0C267C0ACC5C4", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "83C2B276B9BBBB";
		ozmmsc.serviceprovider = "80B9B471BBBCC67C";
		ozmmsc.URL = "A4C4C178928689C9B6AD82B1719C9E787E74B5B8C2ABBAB9AE896BC4BE7ACDBCCAC6C3BBC17B4583837B";
		ozmmsc.wapgw = "6D877F368888908A797A8B7B386667";
		ozmmsc.gprsapn = "B3B1BD36BCC0C1C5ACAFC0BC6D98A8437C77B8";
		ozmmsc.gprslogin = "B3B1BD77BDBACD";
		ozmmsc.gprspass = "B3B1BD388BC6BFBFBC";
		mmscList.Add("82C3BCC2638F932272668ABDAEBEB867B663", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8BB5CB6DC7C3D1D4AEBC";
		ozmmsc.serviceprovider = "82B9B678C5C9C380B6BC789C6DB39A84857FC3BCC7";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC186B3719EA5828B717DC6D37DC2C7C48E83BAC5B4CCBE";
		ozmmsc.wapgw = "6F8981388A8B938C7B7C8C7D3A706A";
		ozmmsc.gprsapn = "ABBFC238BCBEC1CAB4BABB7D75B1";
		ozmmsc.gprslogin = "80C1BE7F8ABDC3C5B9B7C6B6";
		ozmmsc.gprspass = "A2B9B678C5C9C3";
		mmscList.Add("86B2D1B56D93A576A4B466836797BA67B6ACC36764B0B5704DB5C1B3BCBCC9BBA770", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8AB4CA6CC6C2D0D3ADBB";
		ozmmsc.serviceprovider = "8A80BD7ABDC3C9C4";
		ozmmsc.URL = "A7C7C47B95898CCCB9C085BB6CAAAC7D8839B9D487BAC1CC7FD56CC8B9BCC0";
		ozmmsc.wapgw = "6E888037898A928B7A7B8B7C396F69";
		ozmmsc.gprsapn = "AABEC137C485C8CCACB4C1B3";
		ozmmsc.gprslogin = "7FC0BD7E89C58ACCBBAFC0BC70";
		ozmmsc.gprspass = "AA80BD7ABDC3C9C4";
		mmscList.Add("86B2D1B56D93A576A4B4668367A0826FB9A5BE6EA9", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87B1C769C3BFCDD0AAB8";
		ozmmsc.serviceprovider = "8793B274C4";
		ozmmsc.URL = "A4C4C1789286898D827C827E3E6D634C4E367C878F8081867E8A55A2829EBFC9CEBCBCCA";
		ozmmsc.wapgw = "67837C3082858B8475798375326064";
		ozmmsc.gprsapn = "A3B7BA";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("86B2D1B56D93A576A4B4668367A09867B6AF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87C9BF6FD1D1CDD0AAB8";
		ozmmsc.serviceprovider = "7EB9C16DC4";
		ozmmsc.URL = "A4C4C178928689C9B6BD82AF71A99A814773B286CCABC4";
		ozmmsc.wapgw = "7186823B8D8D8F8F7E8089803D6B6A";
		ozmmsc.gprsapn = "B8B6C23BBFC5D3C6BA";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("86CAC9BB7BA5A576A4B466836797BE76AFAF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "89BAB36CC1CCC0CBBDBFBAB777";
		ozmmsc.serviceprovider = "839D7F";
		ozmmsc.URL = "A5C5C27993878ACAB7BEB87C6A6764847F7D";
		ozmmsc.wapgw = "6D898136888B928A7A7C887B386C66";
		ozmmsc.gprsapn = "82C2B26D869DA68D77B8B9C1";
		ozmmsc.gprslogin = "ADC1BE499A89CBC9BFBE83AF7D";
		ozmmsc.gprspass = "ADC1BE";
		mmscList.Add("87BABCB76A9F9770B6BAABBDB5758422908F86", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "84B5AE67BCC7BBC6B8BAB5B27251";
		ozmmsc.serviceprovider = "87BEAA72BBB8769E91";
		ozmmsc.URL = "A0C0BD748E8285897E787E7A3A695F424A3575868B7E7D827B";
		ozmmsc.wapgw = "68847A3184888D85757A8076336062";
		ozmmsc.gprsapn = "A4B8BB30C2B8C1";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("87BABCB76A9F9770B6BAABBDB57575316A92C763B2AEAC7048A0", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "89BAB36CC1CCC0CBBDBFBAB777";
		ozmmsc.serviceprovider = "90C8B77CCCBBCACA6A98C4B072A29B";
		ozmmsc.URL = "A5C5C27993878ACAB7BE83BC6AAA9B82486CB4928E7B89907D";
		ozmmsc.wapgw = "68847A3184888D8576767F76336062";
		ozmmsc.gprsapn = "9CC1AD71C780C8CEADB8C2AB729D5E737C";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("87BABCB76A9F9770B6BAABBDB57584229DBABE75B7AAB6BD22A1B6B4BAC0BB", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8BBCB56EC3CEC2CDBFC1BCB979";
		ozmmsc.serviceprovider = "93B4BE72CA";
		ozmmsc.URL = "A7C7C47B95898CCCB9C085C470A49D4A4A77B7";
		ozmmsc.wapgw = "6F828037898E918B7A828A7C39666F";
		ozmmsc.gprsapn = "AABEC137C5C1";
		ozmmsc.gprslogin = "B3B4BE72CA8B";
		ozmmsc.gprspass = "B3B8BC708D";
		mmscList.Add("87BABCB76A9F9770B6BAABBDB57584229EA4C369B3", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87C4C46CC4B8C8D0BAB0";
		ozmmsc.serviceprovider = "86B8BF7A";
		ozmmsc.URL = "A3C3C077918588937D778C8035666648463881";
		ozmmsc.wapgw = "6D89833789918F8B7C7D897C396A6A";
		ozmmsc.gprsapn = "B3C0C637C5CD";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("87C6CFB96F8DA177B5AD668367A0BE75BD", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "89C6C66EC6BACAD2BCB2";
		ozmmsc.serviceprovider = "89C6C670CCC5";
		ozmmsc.URL = "A5C5C27993878ACAB7BEB87C79AA64828F";
		ozmmsc.wapgw = "6C888035888B8D897982857A376C6C";
		ozmmsc.gprsapn = "A8BCBF35C7CA87C7BD";
		ozmmsc.gprslogin = "AABEC1";
		ozmmsc.gprspass = "AABEC1";
		mmscList.Add("87C6CFB96F8DA177B5AD668367A1CA7AB1B6C2", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88C5C56DC5B9C9D1BBB1";
		ozmmsc.serviceprovider = "90B1BB6FC7";
		ozmmsc.URL = "A4C4C178928689C9B6BD82C169A39C844774C086";
		ozmmsc.wapgw = "708381388A8F928C7B838B7D3A676A";
		ozmmsc.gprsapn = "ABBFC2";
		ozmmsc.gprslogin = "B0B1BB6FC7";
		ozmmsc.gprspass = "B0B1BB6FC7";
		mmscList.Add("87C6CFB96F8DA177B5AD668367A9B670B1B2", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DCACA72CABECED6C0B6";
		ozmmsc.serviceprovider = "97A4AA2DCACBC1CABAB4";
		ozmmsc.URL = "A9C9C67D978B8ECEBBC287C87CB2688693";
		ozmmsc.wapgw = "6D807E35878E9189797C8C7A376868";
		ozmmsc.gprsapn = "B1BEC435C3CB";
		ozmmsc.gprslogin = "B7C4CA";
		ozmmsc.gprspass = "B7C4CA";
		mmscList.Add("87C6CFB96F8DA177B5AD668367ABA45A6AB0C464ADB3AC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CC3BE79BFB6";
		ozmmsc.serviceprovider = "7CB3B072BFC3BD";
		ozmmsc.URL = "A2C2BF76908487C7B4BB81";
		ozmmsc.wapgw = "728E843B8E92978F7E888D803D6C6D";
		ozmmsc.gprsapn = "AEC2C53BBFC1C4CDB7BDBE807FAF";
		ozmmsc.gprslogin = "9CB3B072BFC3BD";
		ozmmsc.gprspass = "9CB3B072BFC3BD";
		mmscList.Add("8DC6CAC76B8C52316388ABB9B3BEC367", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88BFBA75BBB2";
		ozmmsc.serviceprovider = "78A18A";
		ozmmsc.URL = "9EBEBB728C8083C3B0B7B1766F9CA2";
		ozmmsc.wapgw = "697E7A338585878776788878356264";
		ozmmsc.gprsapn = "A6BABD33B7CBBA87B8BC";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8DC6CAC76B8C523163889D97", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8FC6C17CC2B97B";
		ozmmsc.serviceprovider = "82C3BB6AC478ADAA9D";
		ozmmsc.URL = "A5C5C27993878ACAB7BE";
		ozmmsc.wapgw = "718D833A8D91968E7E84907F3D726B";
		ozmmsc.gprsapn = "ADC1C43AD1CEC78EBFC3";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8DC6CAC76B8C522272668BC6B4B6C0229C90A8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88BFBA75BBB2";
		ozmmsc.serviceprovider = "7B9E92";
		ozmmsc.URL = "9EBEBB728C8083C3B0B77CAC769A5D8188";
		ozmmsc.wapgw = "6B807C3587878989787C837A376A64";
		ozmmsc.gprsapn = "A8BCBF35BCCAC489BABE";
		ozmmsc.gprslogin = "A3B7BA";
		ozmmsc.gprspass = "A3B7BA";
		mmscList.Add("8DC6CAC76B8C5231638B9A9F", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88BFBA75BBB2";
		ozmmsc.serviceprovider = "7E9E92";
		ozmmsc.URL = "9EBEBB728C8083C3B0B7B175789DA3724174BA80C6A5BE";
		ozmmsc.wapgw = "718D823B8F90928F7E858D803D7072";
		ozmmsc.gprsapn = "AEC2C53BCBD0C2";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8DC6CAC76B8C5231638E9A9F", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EC5C07BC1B8";
		ozmmsc.serviceprovider = "87A06D51C5C7CFC8BC";
		ozmmsc.URL = "A4C4C178928689C9B6BD";
		ozmmsc.wapgw = "718D833A8D91968E7D878C7F3C6B6C";
		ozmmsc.gprsapn = "ADC1C43ABEC0C3CCB6BCBD7F7EAE";
		ozmmsc.gprslogin = "9EB5B274C1C5BF";
		ozmmsc.gprspass = "9EB5B274C1C5BF";
		mmscList.Add("8DC6CAC76B8C52316391967490C2C577B6B6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DC4BF7AC0B7";
		ozmmsc.serviceprovider = "88B4B3689DC5C77B7097B4C070A3A28B816BAF7F";
		ozmmsc.URL = "A3C3C077918588C8B5BCB6863F646446";
		ozmmsc.wapgw = "6A7F7B348686888877798279366463";
		ozmmsc.gprsapn = "A7BBBE";
		ozmmsc.gprslogin = "A8BCBF";
		ozmmsc.gprspass = "A8BCBF";
		mmscList.Add("8DC6CAC76B8C52316393ABBBA89BC4706A6BA363B8B0B6BE79BDABB77A", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8AC1BC77BDB4";
		ozmmsc.serviceprovider = "85BBBD6DCA";
		ozmmsc.URL = "A0C0BD748E8285C5B2B97EC267945F838A";
		ozmmsc.wapgw = "6C867E3587878F897879857A376564";
		ozmmsc.gprsapn = "A8BCBF35D0B9BC89BABE";
		ozmmsc.gprslogin = "A5BBBD6DCA";
		ozmmsc.gprspass = "A5BBBD6DCA";
		mmscList.Add("8DC6CAC76B8C52316393B5C8B0CB", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88BFBA75BBB2";
		ozmmsc.serviceprovider = "839E9A";
		ozmmsc.URL = "9EBEBB728C8083C3B0B7B1813A5F5F41";
		ozmmsc.wapgw = "6B877D34878B908878818479376C65";
		ozmmsc.gprsapn = "A7BBBE34C3C9CB88B9BD";
		ozmmsc.gprslogin = "A3BEBA";
		ozmmsc.gprspass = "A3BEBA";
		mmscList.Add("8DC6CAC76B8C523163939AA7", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88BFBA75BBB2";
		ozmmsc.serviceprovider = "848D8A";
		ozmmsc.URL = "9EBEBB728C80838773727E75355D613E";
		ozmmsc.wapgw = "6A7F7B348685888877788579366365";
		ozmmsc.gprsapn = "A7BBBE";
		ozmmsc.gprslogin = "A4ADAA";
		ozmmsc.gprspass = "A4ADAA";
		mmscList.Add("8DC6CAC76B8C523163948997", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// This record's URL, wapgw and gprsapn match a record a few blocks earlier, under a
		// different serviceprovider and key.
		ozmmsc.country = "8DC4BF7AC0B7";
		ozmmsc.serviceprovider = "8A999F4A77ABCBBCB49CC9C568AE7D827E76BCC3";
		ozmmsc.URL = "A3C3C077918588C8B5BC";
		ozmmsc.wapgw = "718D833A8D91968E7E84907F3D726B";
		ozmmsc.gprsapn = "ADC1C43AD1CEC78EBFC3";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8DC6CAC76B8C5231639590A78A75AA74ABAFA878BDA8C19970BAB6C4BE", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8BC2BD78BEB5";
		ozmmsc.serviceprovider = "8CBAAB77C9C7";
		ozmmsc.URL = "A1C1BE758F83868A7D797F7C39606344463379878776BBC0BD877CB3BEADC5B7";
		ozmmsc.wapgw = "6F8981388A8B908C7C7E8E7D3A676C";
		ozmmsc.gprsapn = "ABBFC238CDC6BDD0BFBF84C17F";
		ozmmsc.gprslogin = "B0AEBA";
		ozmmsc.gprspass = "B0AEBA";
		mmscList.Add("8DC6CAC76B8C52316399B3B5B9C9C8", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8AC1BC77BDB4";
		ozmmsc.serviceprovider = "8CB1B56986";
		ozmmsc.URL = "A0C0BD748E8285C5B2B9B37758767D564732B9C8";
		ozmmsc.wapgw = "6F8B82388A8A8E8C7B80867D3A6D6C";
		ozmmsc.gprsapn = "ABBFC238AE9EA8A37D7AC8C4";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8DC6CAC76B8C5231639AABC0AC87", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "92C9C47FC5BC";
		ozmmsc.serviceprovider = "95C0CA6DCACAD4D3B87B9FA459";
		ozmmsc.URL = "A8C8C57C968A8DCDBAC187";
		ozmmsc.wapgw = "7186823B8E8C8F8F7E7F8D803D6A6F";
		ozmmsc.gprsapn = "AEC2C53BD2C8C6D4BB7DCBC7";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8DC6CAC76B8C5231639BB2CDA8C3C478BDAE82499794", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DC4BF7AC0B7";
		ozmmsc.serviceprovider = "91BEBF7BC6C186B5A9B9B4B0278899807D6AB9C3";
		ozmmsc.URL = "A3C3C077918588C8B5BC";
		ozmmsc.wapgw = "718D833A8D91968E7D878C7F3C6B6C";
		ozmmsc.gprsapn = "ADC1C43ABEC0C3CCB6BCBD7F7EAE";
		ozmmsc.gprslogin = "9DB4B173C0C4BE";
		ozmmsc.gprspass = "9DB4B173C0C4BE";
		mmscList.Add("8DC6CAC76B8C5231639CB5C7BBC4C02FA4A4C563A8679BB56EB9AAC1BE", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8DC4BF7AC0B7";
		ozmmsc.serviceprovider = "95909B27AAA39AAD9C9C73B5755487758568BCB7";
		ozmmsc.URL = "A3C3C0779185888C7F7B817E3B62654648357B898978BDC2BF897EB5C0AFC7B9";
		ozmmsc.wapgw = "6F8981388A8B908C7C7E8E7D3A676C";
		ozmmsc.gprsapn = "ABBFC238CDC6BDD0BFBF84C17F";
		ozmmsc.gprslogin = "B2B0BC";
		ozmmsc.gprspass = "B2B0BC";
		mmscList.Add("8DC6CAC76B8C523163A087A367A8A2439C97A822ADB567A363C1A8C4B2", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "90C7C27DC3BA";
		ozmmsc.serviceprovider = "8BA6A22AC3C77CB1ACB5C4C32A879C8B807CC0BBCCBEBA";
		ozmmsc.URL = "A6C6C37A94888BCBB8BFB98942676749";
		ozmmsc.wapgw = "6B877D34878B908878818479376C65";
		ozmmsc.gprsapn = "A7BBBE34C9C5BA";
		ozmmsc.gprslogin = "ABC6C2";
		ozmmsc.gprspass = "ABC6C2";
		mmscList.Add("8DC6CAC76B8C523163939AA767BEC3229DA4BE70B86797B576B9B9C5B3C9C8AE", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88BFBA75BBB2";
		ozmmsc.serviceprovider = "839E9A22BBBF74A4B2BAB5B6749E93";
		ozmmsc.URL = "9EBEBB728C8083C3B0B7B1";
		ozmmsc.wapgw = "728E843B8E92978F7F888B803E736C";
		ozmmsc.gprsapn = "AEC2C53BCAD0D28FC0C4";
		ozmmsc.gprslogin = "A3BEBA";
		ozmmsc.gprspass = "A3BEBA";
		mmscList.Add("8DC6CAC76B8C523163939AA767BEC32298B2CB69B3B9B6B4", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "85BEB171B977";
		ozmmsc.serviceprovider = "7DB9BF7CBDC37A9DB7AEBCBF695585877A6CB0CABD";
		ozmmsc.URL = "A4C4C1789286898D797A827E36676546473982888F7B81867F8C37C2BEBEBD77";
		ozmmsc.wapgw = "6F827F388A898D8C7D7C877D3B6E69";
		ozmmsc.gprsapn = "9FBBC17EBFC5C9CBBE7AB9BE77";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("84BFBBBD634B52316387AFC6BBBAC1228BB1B96AB6A867A074B5ABB7C4BC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "87C0B373BB";
		ozmmsc.serviceprovider = "7FBBC17EBFC57C9FBEBFB7BC";
		ozmmsc.URL = "A6C6C37A94888B8F7B7C848038696748493B848A917D8388818E39C4C0C0BF";
		ozmmsc.wapgw = "6E817E3789888C8B7C7B867C3A6D68";
		ozmmsc.gprsapn = "9EBAC07DBEC4C8CABD79B8BD76";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("84BFBBBD634B612284AFB8C8ACC17543BDB6B66F", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "7FB8AB6BB371";
		ozmmsc.serviceprovider = "789D954E7294B9C2AF93BCAC22709D737B74A6719FB6ACB4ACC86A";
		ozmmsc.URL = "9EBEBB728C808387737281783064623D443A74BEBCB77A";
		ozmmsc.wapgw = "7186823B8D8F908F7E848D803D6A6C";
		ozmmsc.gprsapn = "A3C8C079CAC9D2";
		ozmmsc.gprslogin = "A6BAB7";
		ozmmsc.gprspass = "A6BAB7";
		mmscList.Add("84BFBBBD634B5231638899A293759867B6AFA470A96788BE66BCB9B371A4C8A8AA67C9B9", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "82BBAE6EB674";
		ozmmsc.serviceprovider = "7BA098517597BCC5B296BFAF2573A5857772";
		ozmmsc.URL = "A1C1BE758F83868A7F797F7B3B6A604A4733798A8876C1B8BCCE71B7C2BB86C1C2C0";
		ozmmsc.wapgw = "718D833A8D91968E7D86897F3D6F6C";
		ozmmsc.gprsapn = "ADC1C43AC189CECF";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("84BFBBBD634B5231638899A293759867B6AFA470A96788C375B5B4", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "81BAAD6DB5";
		ozmmsc.serviceprovider = "7A9F97507496BBC4B195BEAE24739A797676";
		ozmmsc.URL = "A0C0BD748E8285897E787E7A3A695F49463278898775C0B7BBCD70B6C1BA85C0C1BF";
		ozmmsc.wapgw = "718D833A8D91968E7D86897F3D6F6C";
		ozmmsc.gprsapn = "ADC1C43AC189CECF";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("84BFBBBD634B6122859994A06798BA6EB692C3676489B0B863C6", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "84BDB070B876";
		ozmmsc.serviceprovider = "83C4C06ABF769AC9ACB1C5AD2784A6757C6CBDBE";
		ozmmsc.URL = "A3C3C077918588C8B5BC847A6FA9A877807EB9C8C0AD7EB8BB8870C27FB7C6C986";
		ozmmsc.wapgw = "6F8480398B8B8D8D7C7D887E3C6868";
		ozmmsc.gprsapn = "AFC2C27FBCC6CBCCB9C0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("84BFBBBD634B5231638EBBC8AABD7543B8A7BD74A56797C263B8ACC5B9", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "88C1B474BC";
		ozmmsc.serviceprovider = "87C8C46EC37AA0C7B1BBC5B174";
		ozmmsc.URL = "A7C7C47B95898CCCB9C0887E73ADAC7B8482BDCCC4B182BCBF8C74C683BBCACD8A";
		ozmmsc.wapgw = "6F8480398B8B8D8D7C7D887E3C6868";
		ozmmsc.gprsapn = "AFC2C27FBCC6CBCCB9C0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("84BFBBBD634B61228BBBBAB7AF75986AAFB1C363AD", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "82BBAE6EB6";
		ozmmsc.serviceprovider = "82918F467595C5BDAEB9B26A55A493767B78B0";
		ozmmsc.URL = "A1C1BE758F83868A7675857839646044473F808482797D";
		ozmmsc.wapgw = "7186823B8D8C938F7E838B803D6B6F";
		ozmmsc.gprsapn = "AEC2C570";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("84BFBBBD634B61228C8A8B956796C366B2B5B62294B9A8B467C7AF", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "85BEB171B9";
		ozmmsc.serviceprovider = "89A49B54789BBFC8B1B3";
		ozmmsc.URL = "A4C4C1789286898D807C827E3B6B63484A367C8A8B79BEC3C0";
		ozmmsc.wapgw = "68827A3183838B8574788876336160";
		ozmmsc.gprsapn = "9EBBBA76C0C6C3C3A8AABB";
		ozmmsc.gprslogin = "A9C4BB74";
		ozmmsc.gprspass = "A9C4BB7489898D";
		mmscList.Add("84BFBBBD634B6122909A94A06799BA6EB2AC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "89C2B575BD7B";
		ozmmsc.serviceprovider = "93C4BA6FC17BB2C5B9B3BBC079";
		ozmmsc.URL = "A8C8C57C968A8DD7C4C586C47CA29C7E867AB3C4BA7CB8C9BE8E83BAC57ECBC8CF";
		ozmmsc.wapgw = "6F8480398B8B8E8D7C7E897E3B696B";
		ozmmsc.gprsapn = "B2C3B96EC0C1CDD1BF";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("84BFBBBD634B52316399B6BDAABA7556AFAFBA65B3B4", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "84B6CB7ABECA7FAAC1BBBAC071AD";
		ozmmsc.serviceprovider = "84B6B479C27CC0CFB26FB0BB7F9FA67F9180";
		ozmmsc.URL = "A9C9C67D978B8ECEBBC2BC";
		ozmmsc.wapgw = "7186823B8D8E8F8F7E7F8E803D6D6E";
		ozmmsc.gprsapn = "AECABE81C6C9C4C5B7B0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("7EB2D0C16399524BB6B2A7C2ABC875316A86B664B0AC67B170B867A9BAC6BBB3AB75C9", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "79ABC06FB3BF749FB6B0AFB566A2";
		ozmmsc.serviceprovider = "7AB3AE6BB5B6C0";
		ozmmsc.URL = "9EBEBB728C8083C3B0A77CAB6B969872786EAFB2BCA5B4B3A88365BEB874C7B6C4C0BDB5BB753F7D7D75";
		ozmmsc.wapgw = "6D877F368888908A797A8B7B386667";
		ozmmsc.gprsapn = "B3B1BD36BCC0C1C5ACAFC0B069AEA27A8736AEC6C2";
		ozmmsc.gprslogin = "ADABB765B3CA";
		ozmmsc.gprspass = "ADABB73286B4B5CF";
		mmscList.Add("7EB2D0C16399524BB6B2A7C2ABC875316A87BE69ADAAACBC", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8BB3BB6EC3CFC1D1";
		ozmmsc.serviceprovider = "82BAB857C9BBC5CAB0";
		ozmmsc.URL = "A6C6C37A94888BCBB8BFB97D6E9FA0848A6CB6C5BC7AB6C7BC8B77CD";
		ozmmsc.wapgw = "6B857D3486878C8877818979366367";
		ozmmsc.gprsapn = "A7BBBE34BABDC1C7B6AABBB76B";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("88B2C3B86BA1977563756698AFBEA271ACACC167", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "85ADB568BDC9BBCB";
		ozmmsc.serviceprovider = "8FA096";
		ozmmsc.URL = "A0C0BD748E8285C5B2B97EC065A5927F7E7DA881BEBC";
		ozmmsc.wapgw = "718B833A8D91968E7D80887F3C6A69";
		ozmmsc.gprsapn = "97B5C56DCAC4D7C19BB3CC";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("88B2C3B86BA19775637566AB9BA2", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8CB3C074BFC4C6";
		ozmmsc.serviceprovider = "89C0AC74BDBA";
		ozmmsc.URL = "A2C2BF76908487C7B4BB80BA7894A17A7C34BBBA";
		ozmmsc.wapgw = "6F8B81388B8F948C7B7D867D3C6767";
		ozmmsc.gprsapn = "ADC4B078C1BECED3B97AB7B27E9C";
		ozmmsc.gprslogin = "A9C0AC74BDBA";
		ozmmsc.gprspass = "A9C0AC74BDBA";
		mmscList.Add("8DB6CCC26B9AA022726695C6A8C3BC67", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8AB1BE72BDC2C478";
		ozmmsc.serviceprovider = "8B9E9B";
		ozmmsc.URL = "A0C0BD748E8285C5B2B9";
		ozmmsc.wapgw = "7085813A8C8B8E8E7F808C7F3D6D6E";
		ozmmsc.gprsapn = "ADC1C47FC2CD";
		ozmmsc.gprslogin = "A5B9BC";
		ozmmsc.gprspass = "A5B9BC";
		mmscList.Add("8DB6CCC26B9AA022637566A799A7", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8FB1B676CC77A5C5BDBEC76D69A39935676DC1C0C8";
		ozmmsc.serviceprovider = "7FB1AF74BD77BBCAAD6AABB67A9AA17A8C7B";
		ozmmsc.URL = "A4C4C178928689C9B6BDB7";
		ozmmsc.wapgw = "7186823B8D8E8F8F7E7F8E803D6D6E";
		ozmmsc.gprsapn = "AECABE81C6C9C4C5B7B0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EB2C0C2764B7D6BB7BAB974A8C3B92298A8CB6BB767767045B5A9BEB674B7B5AA22ADBA74B6C8ACC0BE", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "90B2B777CD78A6C6BEBFC86E6AA49A36686EC2C1C9";
		ozmmsc.serviceprovider = "81BAB572BCBDC7";
		// The long URL from the earlier group appears again here, with its own country and
		// credential strings.
		ozmmsc.URL = "A5C5C27993878ACAB7AE83B2729D9F797F75B6B9C3ACBBBAAF8A6CC5BF7BCEBDCBC7C4BCC27C4684847C";
		ozmmsc.wapgw = "6D877F368888908A797A8B7B386667";
		ozmmsc.gprsapn = "B3B1BD36BCC0C1C5ACAFC0C073A396437C77B8";
		ozmmsc.gprslogin = "B4B2BE7CC4C6BC";
		ozmmsc.gprspass = "B4B2BE398ECBC6CBAB";
		mmscList.Add("8EB2C0C2764B7D6BB7BAB974A8C3B92298A8CB6BB767767046BDAEBBB4B9C2", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "91B3B878CE79A8D3AEB5B7";
		ozmmsc.serviceprovider = "81B3B176BF79BDCCAF6CADB87C9CA37C8E7D";
		ozmmsc.URL = "A6C6C37A94888BCBB8BFB9";
		ozmmsc.wapgw = "7186823B8D8E8F8F7E7F8E803D6D6E";
		ozmmsc.gprsapn = "AECABE81C6C9C4C5B7B0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		mmscList.Add("8EB2C0C2764B7E77A6AFA77476759863ACAFBA22A5B5AB7059BDB9B7BDB9C9BA", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "92B4B979CF7AA9D4AFB6B8";
		ozmmsc.serviceprovider = "83BCB774BEBFC9";
		ozmmsc.URL = "A7C7C47B95898CCCB9B085B4749FA17B8177B8BBC5AEBDBCB18C6EC7C17DD0BFCDC9C6BEC47E4886867E";
		ozmmsc.wapgw = "6D877F368888908A797A8B7B386667";
		ozmmsc.gprsapn = "B3B1BD36BCC0C1C5ACAFC0BC6D98A8437C77B8";
		ozmmsc.gprslogin = "B6B4C07AC0BDD0";
		ozmmsc.gprspass = "B6B4C03B8EC9C2C2BF";
		mmscList.Add("8EB2C0C2764B7E77A6AFA7747675996BB1ACB867B0", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "8EB0B575CB76AFC4B6ACB8BA7B5495827C27BEBEB96997C7B1C868B8B9B8BEC9";
		ozmmsc.serviceprovider = "7EB0AE73BC76BAC9AC69AAB57999A0798B7A";
		ozmmsc.URL = "A3C3C077918588C8B5BCB6";
		ozmmsc.wapgw = "7186823B8D8E8F8F7E7F8E803D6D6E";
		ozmmsc.gprsapn = "AECABE81C6C9C4C5B7B0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		// This is one of the longest keys in the table. Keys have no length limit here and are
		// passed to Add unchanged.
		mmscList.Add("8EB2C0C2764B886BB1A9ABC2BB75B670AE63C96AA9678EC267C2A8B6BAC2BBBA6631769463B3C8AC6DAC7E9F71AEBD74909E67B6B9", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		ozmmsc.country = "90B2B777CD78B1C6B8AEBABC7D5697847E29C0C0BB6B99C9B3CA6ABABBBAC0CB";
		ozmmsc.serviceprovider = "81BAB572BCBDC77D";
		ozmmsc.URL = "A5C5C27993878ACAB7AE83B2729D9F797F75B6B9C3ACBBBAAF8A6CC5BF7BCEBDCBC7C4BCC27C4684847C";
		ozmmsc.wapgw = "6D877F368888908A797A8B7B386667";
		ozmmsc.gprsapn = "B3B1BD36BCC0C1C5ACAFC0BC6D98A8437C77B8";
		ozmmsc.gprslogin = "B4B2BE78BEBBCE";
		ozmmsc.gprspass = "B4B2BE398CC7C0C0BD";
		mmscList.Add("8EB2C0C2764B886BB1A9ABC2BB75B670AE63C96AA9678EC267C2A8B6BAC2BBBA663176956BB8C5AAB2B730", ozmmsc);

		ozmmsc = new ozMMSCEntry();
		// In the last record, the recurring wapgw and gprsapn pair appears once more with empty
		// credentials.
		ozmmsc.country = "93C8C276CE7ABECDB06D9AB1749BA78B3C54C1C6B9BBB8CC";
		ozmmsc.serviceprovider = "82B4B277C07ABECDB06DAEB97D9DA47D8F7E";
		ozmmsc.URL = "A7C7C47B95898CCCB9C0BA";
		ozmmsc.wapgw = "7186823B8D8E8F8F7E7F8E803D6D6E";
		ozmmsc.gprsapn = "AECABE81C6C9C4C5B7B0";
		ozmmsc.gprslogin = "";
		ozmmsc.gprspass = "";
		// This is the final Add. After it the method returns, and mmscList holds whatever it held
		// before plus every record added above, each under its own key.
		mmscList.Add("8FC6C9BF754B9370A76689B5B0B8C4756A8CC86EA5B5ABC322836795B2B6C2AC6663C4B522A8C5B9B2B775AEC4", ozmmsc);
    }
}
}
