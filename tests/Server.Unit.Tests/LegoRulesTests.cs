using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

/// <summary>
/// The parameters of the EV3 direct commands the Lego connection (164) sends to the brick: a
/// constant in its shortest form (LC0 one byte, LC1/LC2 with the 0x81/0x82 tag, little-endian)
/// and a global variable index (GV0 0x60|index, GV1 with 0xE1).
/// </summary>
public class LegoRulesTests
{
    [Fact]
    public void DirectCommandParametersAreEncodedInTheirShortestForm()
    {
        Assert.Equal(new byte[] { 0x3F }, OzProtocolLego.Const(-1));
        Assert.Equal(new byte[] { 0x05 }, OzProtocolLego.Const(5));
        Assert.Equal(new byte[] { 0x81, 0x64 }, OzProtocolLego.Const(100));
        Assert.Equal(new byte[] { 0x82, 0xE8, 0x03 }, OzProtocolLego.Const(1000));
        Assert.Equal(new byte[] { 0x64 }, OzProtocolLego.GlobalVar(4));
        Assert.Equal(new byte[] { 0xE1, 0x40 }, OzProtocolLego.GlobalVar(64));
    }
}
