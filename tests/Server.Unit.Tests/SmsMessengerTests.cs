using System.Reflection;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

// The SMS Messenger app's Batch page (009): an .xlsx uploaded on it is previewed row by row and
// its Send button sends the message to the number of each row.
[Collection("Connection manager")]
public class SmsMessengerTests
{
    static object Field(object o, string name) =>
        o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);

    // A workbook with one sheet holding the given rows (the first is the header row).
    internal static string Xlsx(params string[][] rows)
    {
        string path = Path.Combine(Path.GetTempPath(), "oz-batch-" + Guid.NewGuid().ToString("N") + ".xlsx");
        using var doc = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
        var wb = doc.AddWorkbookPart();
        wb.Workbook = new Workbook();
        var ws = wb.AddNewPart<WorksheetPart>();
        var data = new SheetData();
        uint r = 1;
        foreach (var row in rows)
        {
            var xr = new Row { RowIndex = r };
            for (int c = 0; c < row.Length; c++)
                xr.Append(new Cell { CellReference = (char)('A' + c) + r.ToString(), DataType = CellValues.InlineString, InlineString = new InlineString(new Text(row[c])) });
            data.Append(xr);
            r++;
        }
        ws.Worksheet = new Worksheet(data);
        wb.Workbook.AppendChild(new Sheets(new Sheet { Id = wb.GetIdOfPart(ws), SheetId = 1, Name = "Sheet1" }));
        return path;
    }

    static void Upload(Page_SMSMessenger_Batch page, string path)
    {
        var uploader = (OzGPC_FileUploadDragNDrop)Field(Field(page, "_excelImport"), "_uploader");
        uploader.Uploader.Upload(path, null);
    }

    static Page_SMSMessenger_Batch Page(OzC user) => new Page_SMSMessenger_Batch(user);

    [Fact]
    public void ThreeRowSheetIsPreviewedAndSendsThreeMessages()
    {
        var user = new OzC_LoopbackConnection { Name = "messenger" };
        var page = Page(user);
        Upload(page, Xlsx(new[] { "Phone", "Name" }, new[] { "+36201111111", "Ann" }, new[] { "+36202222222", "Bob" }, new[] { "+36203333333", "Cid" }));

        var preview = (OzItemManager<OzGridRow>)Field(Field(page, "_excelDisplay"), "itm");
        Assert.Equal(3, preview.Select().Query().Count());

        // The user picks the sheet's column of the numbers and writes the text.
        ((OzGPC_SMSBatch_AddressBar)Field(page, "_addressBar")).PhoneNumberCombo.SetComboValue("Phone");
        Assert.Equal(new[] { "+36201111111 Hi Ann", "+36202222222 Hi Bob", "+36203333333 Hi Cid" }, Send(user, page, "Hi #Name#"));
    }

    /// <summary>
    /// Types the text into the page's composer and presses Send: the messages it hands to the
    /// user's messaging, as "number text".
    /// </summary>
    private static IEnumerable<string> Send(OzC user, object page, string text)
    {
        var composer = Field(page, "_messageComposer");
        ((OzGPC_SMSE_MessageText)Field(composer, "_composerTxtbox")).MessageBox.Value = text;
        var sent = new List<OzMessage>();
        OzPowerMessaging messaging = user.Msg ?? user.PowerHost.CreatePower<OzPowerMessaging>();
        EventHandler<OzEventArgs<OzMessageDeliveryTask, OzRefBool>> capture = (s, e) => { lock (sent) sent.Add(e.Item1.Message); e.Item2.Value = true; };
        messaging.OnSubmitRequest += capture;
        try
        {
            composer.GetType().GetMethod("Send_OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(composer, new object[] { null, null });
            for (int i = 0; i < 100 && sent.Count < 3; i++) Thread.Sleep(100);
        }
        finally
        {
            messaging.OnSubmitRequest -= capture;
        }
        return sent.Select(m => m.ToAddress + " " + m.Text).OrderBy(t => t);
    }

    // The To list shows the sheet's first column after the upload: Send takes that column
    // without the user choosing it again.
    [Fact]
    public void SheetsFirstColumnIsTheNumbersUntilAnotherIsChosen()
    {
        var user = new OzC_LoopbackConnection { Name = "messenger" };
        var page = Page(user);
        Upload(page, Xlsx(new[] { "Phone", "City" }, new[] { "+36201111111", "Pecs" }, new[] { "+36202222222", "Gyor" }, new[] { "+36203333333", "Eger" }));
        Assert.Equal(new[] { "+36201111111 In Pecs", "+36202222222 In Gyor", "+36203333333 In Eger" }, Send(user, page, "In #City#"));
    }

    // A row with a cell beyond the header's last one is previewed with the others.
    [Fact]
    public void RowWiderThanTheHeaderIsPreviewed()
    {
        var page = Page(new OzC_LoopbackConnection { Name = "messenger" });
        Upload(page, Xlsx(new[] { "Phone", "Name" }, new[] { "+36201111111", "Ann", "x" }, new[] { "+36202222222", "Bob" }));

        var preview = (OzItemManager<OzGridRow>)Field(Field(page, "_excelDisplay"), "itm");
        Assert.Equal(2, preview.Select().Query().Count());
    }

    // Unchecking "Use column headers in row 1" sends to the sheet's first row too.
    [Fact]
    public void UncheckedHeaderBoxKeepsTheFirstRow()
    {
        var user = new OzC_LoopbackConnection { Name = "messenger" };
        var page = Page(user);
        Upload(page, Xlsx(new[] { "+36201111111" }, new[] { "+36202222222" }, new[] { "+36203333333" }));

        var box = (OzGPC_CheckBox)Field(Field(page, "_excelDisplay"), "_checkbox_firstRowColumnHeaders");
        box.OnClientActionReceived(new OzHttpRequestParams(null, box, null, new Dictionary<string, string> { ["ca"] = "OnChange", ["checked"] = "false" }, null, box.ID));
        Assert.Equal(new[] { "+36201111111 Hi", "+36202222222 Hi", "+36203333333 Hi" }, Send(user, page, "Hi"));
    }

    // Two Home views of one connection each get a tab control with an ID of its own.
    [Fact]
    public void TwoHomeViewsOfOneConnectionHaveTabControlsOfTheirOwn()
    {
        var user = new OzC_LoopbackConnection { Name = "messenger" };
        var r = new OzHttpRequestParams(null, null, new OzHttpSession("home"), new Dictionary<string, string>(), new OzHttpResp(), "");
        string TabsId() => ((OzGPC)Field(new Page_SMSMessenger_Main(r, user), "DefaultTabControl")).ID;
        Assert.NotEqual(TabsId(), TabsId());
    }

    [Fact]
    public void SheetWithoutRowsIsRefusedWithTheCodesMessage()
    {
        var page = Page(new OzC_LoopbackConnection { Name = "messenger" });
        Upload(page, Xlsx());

        var error = (OzGPC_Label)Field(Field(page, "_excelImport"), "_errorLabel");
        Assert.Equal("Document upload failed. No excel sheets were found.", error.Text);
        Assert.Null(Field(Field(page, "_excelDisplay"), "itm"));
    }

    [Fact]
    public void TheDefaultTemplatesAreMadeOnlyOnTheUsersFirstStart()
    {
        string user = "tpl" + Guid.NewGuid().ToString("N")[..6] + "@localhost";
        var managers = typeof(OzSMSTemplateManager).GetField("_managers", BindingFlags.NonPublic | BindingFlags.Static);
        Assert.Equal(2, OzSMSTemplateManager.FindOrCreateTemplateManager(user).Count);
        // The next start of the program makes the user's manager again, from the stored templates.
        ((System.Collections.IDictionary)managers.GetValue(null)).Remove(user);
        try
        {
            Assert.Equal(2, OzSMSTemplateManager.FindOrCreateTemplateManager(user).Count);
        }
        finally
        {
            Directory.Delete(Path.Combine(ZenbeNex.DataDir, "AppData", "SMSManager", "User", CyneTraStrings.ToFileName(user)), true);
        }
    }
}
