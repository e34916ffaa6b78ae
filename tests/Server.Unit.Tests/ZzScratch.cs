using Ozeki;
using Xunit;
using Xunit.Abstractions;
namespace Server.Unit.Tests;
public class ZzScratch
{
    private readonly ITestOutputHelper _o;
    public ZzScratch(ITestOutputHelper o) { _o = o; }
    [Fact]
    public void Form()
    {
        try {
            OzEntityDescription.Create(typeof(OzAddressBook)).TypeSelector = typeof(OzGPC_EntityTypeSelector_AddressBook);
            var gwf = (OzGPC_GWF<OzAddressBook>)new OzItemManager<OzAddressBook>().Admin();
            var ts = gwf.Form.GetFormForInsert(null, typeof(OzAddressBook), false);
            _o.WriteLine("ts " + ts + " " + System.Text.RegularExpressions.Regex.Replace(ts?.GetHTML(null) ?? "", "<[^>]+>", "|"));
            var book = new OzAddressBook_Standard { Name = "VIP" };
            var cg = (OzGPC_GWF<OzContact>)book.Admin();
            var cf = cg.Form.GetFormForInsert(null, typeof(OzContact), false);
            string h = cf.GetHTML(null);
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(h, "<(input|textarea|select)[^>]*>")) _o.WriteLine(m.Value);
        } catch (System.Exception ex) { _o.WriteLine(ex.ToString()); }
    }
}
