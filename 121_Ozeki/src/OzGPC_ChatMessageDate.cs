/*
 * Renders a fixed label whose data-datetime attribute holds the given date text. The markup is
 * built once in the constructor and returned for every request.
 */
namespace Ozeki
{
    public class OzGPC_ChatMessageDate : OzGPC_Null
    {
        private readonly string _date;

        public OzGPC_ChatMessageDate(string date)
        {
            _date = "<label class=\"ChatMessageDateTime\" data-datetime=\"" + date + "\"></label>";
        }

        public override string GetHTML(OzHttpRequestParams req = null)
        {
            return _date;
        }

    }
}
