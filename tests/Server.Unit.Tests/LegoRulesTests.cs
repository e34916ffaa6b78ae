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
    // The connection's protocol with the brick's replies handed to it; what it sends goes nowhere.
    class Brick : OzProtocolWithQ_DeviceManager_Lego
    {
        public void Connected() => CallOnConnected();

        public void Reply(params byte[] bytes)
        {
            object data = new OzPDU(bytes);
            ProcessDataReceivedFromLayerBelow(ref data);
        }

        protected override OzProcResult sendCommand(OzPDU commandToSend, out string transferRefOrErrorMsg)
        {
            transferRefOrErrorMsg = "";
            return OzProcResult.Pending;
        }
    }

    /// <summary>
    /// A file moved to the brick (copy, then delete) stays on the computer when the brick refuses
    /// it, and is deleted once the brick took it all; it was deleted either way.
    /// </summary>
    [Fact]
    public void AFileMovedToTheBrickIsDeletedOnlyWhenTheBrickTookIt()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "program");
        var brick = new Brick();
        brick.Connected();
        try
        {
            brick.EnqueueRequestDownload(file, "/home/root/lms2012/prjs/test.rbf", true);
            brick.Reply(0xFF, 0x03, 0x03, 0x92, 0x05, 0x00); // begin download: no permission
            Assert.True(File.Exists(file));

            brick.EnqueueRequestDownload(file, "/home/root/lms2012/prjs/test.rbf", true);
            brick.Reply(0xFF, 0x03, 0x03, 0x92, 0x00, 0x01); // begin download: success, handle 1
            brick.Reply(0xFF, 0x04, 0x03, 0x93, 0x08, 0x01); // the one chunk: end of file
            Assert.False(File.Exists(file));
        }
        finally
        {
            File.Delete(file);
        }
    }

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
