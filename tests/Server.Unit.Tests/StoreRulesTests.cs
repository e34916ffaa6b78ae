using Ozeki;
using Xunit;

namespace Server.Unit.Tests;

// The installer's packages (080): what the package signature check refuses.
public class StoreRulesTests
{
    // An .ozp as the Store app's offline upload reads it: part length, gzipped part, 256-byte
    // signature, signer certificate (none here).
    private static byte[] Package(OzProductSoftware part, byte[] signature)
    {
        byte[] compressed = OzGZIP.CompressToBytes(part.Serialize_Env_ToBytes());
        return BitConverter.GetBytes((ulong)compressed.Length).Concat(compressed).Concat(signature).ToArray();
    }

    [Fact]
    public void AnUnsignedPackageIsReadButItsSignatureDoesNotVerify()
    {
        var part = new OzProductSoftware();
        part.ProductHeader.Name = "Demo";
        part.ProductHeader.Version = "1.0.0";
        string path = Path.Combine(Path.GetTempPath(), "oz-unsigned-" + Guid.NewGuid().ToString("N") + ".ozp");
        File.WriteAllBytes(path, Package(part, new byte[256]));
        try
        {
            var fromFile = new OzProductSoftwareSigned(path);
            Assert.Equal("Demo v1.0.0", fromFile.Part.NamePlusVersion);
            Assert.False(fromFile.IsSignatureValid());

            var downloaded = new OzProductSoftwareSigned(File.ReadAllBytes(path));
            Assert.Equal("Demo v1.0.0", downloaded.Part.NamePlusVersion);
            Assert.False(downloaded.IsSignatureValid());
        }
        finally
        {
            File.Delete(path);
        }
    }

    static void WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
    }

    // A store added as the Store app's Stores page adds it, then refreshed as its Preview page does.
    static OzStoreClient Refreshed(StoreServer.StoreServerStandIn server, string product, bool testStore)
    {
        server.AddProduct(product, "1.0.0", "Demo product", "A product of the stand-in.");
        var store = new OzStoreClient { Url = server.Url, IsTestStore = testStore };
        bool certificateHandled = false;
        store.OnDownloadCertificateCompleted += (s, e) => certificateHandled = true;
        OzFeatureBackground.Instance.Start();
        OzStoreClientManager.Instance.Add(store);
        OzFeatureInstaller.Instance.PerformRefreshSynchronized();
        WaitFor(() => certificateHandled && (!testStore || store.ProductInfos.Count > 0));
        Assert.True(certificateHandled);
        return store;
    }

    // Store > Advanced > Stores > Create new: the name typed on the form is the store's name, which
    // its product cards show ("Store: ...").
    [Fact]
    public void AStoreMadeOnItsFormHasTheTypedName()
    {
        var store = new OzStoreClient();
        var form = new OzFormFactory("").Create(store, new OzGForm_Style { ButtonType = OzButtonSet.OkCancel }, null);
        form.ActionType = OzGPC_GForm.OzGFormActionType.New;
        var post = new Dictionary<string, string> { ["Name"] = "Typed store", ["Url"] = "http://127.0.0.1:9600/" };

        form.ModifySubmit(new OzAjaxUpdateArgs(new OzHttpRequestParams(null, form, new OzHttpSession("s1"), post, new OzHttpResp(), form.ID)));

        Assert.Equal(("Typed store", "http://127.0.0.1:9600/"), (store.Name, store.Url));
    }

    [Fact]
    public void ATestStoreTakesTheStandInsOwnCertificateAndListsItsProduct()
    {
        using var server = new StoreServer.StoreServerStandIn();
        string name = "Demo" + Guid.NewGuid().ToString("N")[..6];
        var store = Refreshed(server, name, testStore: true);
        try
        {
            Assert.NotNull(store.Certificate);
            OzProductInfoOnStoreServer product = OzStoreClientManager.Instance.GetProductInfosOrdered().Single(p => p.Name == name);
            Assert.Equal((server.Url, "Demo product"), (product.StoreURL, product.Title));
        }
        finally
        {
            OzStoreClientManager.Instance.Remove(store);
        }
    }

    [Fact]
    public void AStoreThatIsNoTestStoreDropsACertificateNotSignedByTheRootAndListsNothing()
    {
        using var server = new StoreServer.StoreServerStandIn();
        var store = Refreshed(server, "Demo", testStore: false);
        try
        {
            Assert.Null(store.Certificate);
            Assert.Empty(store.ProductInfos.Select().Query());
            lock (server.Requests) Assert.DoesNotContain(server.Requests, q => q.Contains("Content=PartList"));
        }
        finally
        {
            OzStoreClientManager.Instance.Remove(store);
        }
    }

    // A test store's product is downloaded for the preview (the stand-in answers 404, three tries),
    // each try watched by a stall check on the disk thread: its end must leave every CPU async job
    // scheduled (in the program the Scheduler's once-a-minute call is one of them).
    [Fact]
    public void AStoresDownloadsLeaveTheCpuAsyncJobsScheduled()
    {
        using var server = new StoreServer.StoreServerStandIn();
        OzFeatureBackground.Instance.Start();
        OzThreadModule async = OzFeatureBackground.Instance.BackgroundThreadCPUAsync;
        int top = 1020 + OzFeatureBackground.Instance.BackgroundThreadDisk.GetScheduledListCopy().Count;
        var fillers = new List<OzHeartBeatEntry>();
        while (Enumerable.Range(1000, top - 1000).Any(n => !async.GetScheduledListCopy().Any(j => j.PostMessageId == n)))
            fillers.Add(async.Schedule("StoreRulesTests/filler", () => { }, TimeSpan.FromHours(1)));
        OzStoreClient store = null;
        try
        {
            store = Refreshed(server, "Demo" + Guid.NewGuid().ToString("N")[..6], testStore: true);
            WaitFor(() => server.Requests.ToArray().Count(q => q.Contains("Content=Part&")) == 3 && OzDownloadManager.Instance.Count == 0);

            Assert.All(fillers, filler => Assert.Contains(filler, async.GetScheduledListCopy()));
        }
        finally
        {
            fillers.ForEach(async.Unschedule);
            if (store != null) OzStoreClientManager.Instance.Remove(store);
        }
    }

    // Store > Preview open in a browser that polls it: the card it was last sent opens its product
    // on the ProductOnStoreServer page, which finds the product by the card's ProductID.
    [Fact]
    public void APreviewCardPolledByItsBrowserNamesAProductTheProductPageFinds()
    {
        using var server = new StoreServer.StoreServerStandIn();
        string name = "Demo" + Guid.NewGuid().ToString("N")[..6];
        var store = Refreshed(server, name, testStore: true);
        WaitFor(() => OzDownloadManager.Instance.Count == 0);
        var page = new Page_ProductCards();
        try
        {
            var session = new OzHttpSession("preview-" + name);
            OzHttpRequestParams request() => new OzHttpRequestParams(null, page, session, new Dictionary<string, string>(), new OzHttpResp(), null);
            string shown = page.Index(request()).Body;
            for (int i = 0; i < 5; i++)
            {
                Thread.Sleep(1000);
                var poll = request();
                page.IndexAjax_UpdateIfNecessary(poll);
                foreach (var update in System.Text.Json.JsonSerializer.Deserialize<List<Dictionary<string, string>>>(poll.Response.ToJson()))
                    if (update["data"]?.Contains("ProductID=") == true) shown = update["data"];
            }
            Thread.Sleep(1000);

            string id = System.Text.RegularExpressions.Regex.Match(shown, "ProductID=([^&\"]+)").Groups[1].Value;
            Assert.Equal(name, OzStoreClientManager.Instance.GetProductInfosOrdered().SingleOrDefault(p => p.ID == id)?.Name);
        }
        finally
        {
            page.Dispose();
            OzStoreClientManager.Instance.Remove(store);
        }
    }

    // The Offline page's Install button checks no signature, so its upload must not take a package.
    [Fact]
    public void TheOfflinePagesUploadRefusesAPackageFile()
    {
        var page = new OzGPC_AppStore_InstallOffline();
        var upload = (OzGPC_FileUploadBase)typeof(OzGPC_AppStore_InstallOffline)
            .GetField("_fileUpload", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page);
        Assert.False(upload.IsAllowedFileName("demo.ozp", false, new OzConf_FileUploadValidation(), out string error));
        Assert.Equal("File extension '.ozp' is not a known media type.", error);
    }

    // The Store's ProductInstall and ProductOnStoreServer menu pages, made as the web GUI makes a
    // page for a session: their arrows' PNGs are not in the tree.
    [Fact]
    public void TheProductInstallPagesAreMadeForASession()
    {
        var root = new OzGSN(OzSiteMap.PageName_Home);
        root.AddChildType("ProductInstall", typeof(Page_ProductInstallV1), OzVisibility.LoginRequired);
        root.AddChildType("ProductOnStoreServer", typeof(Page_ProductInstallV2), OzVisibility.LoginRequired);
        foreach (var (name, type) in new[] { ("ProductInstall", typeof(Page_ProductInstallV1)), ("ProductOnStoreServer", typeof(Page_ProductInstallV2)) })
        {
            var request = new OzGSNRequest(null, name);
            var container = Assert.IsAssignableFrom<OzGPC_SessionContainer>(root.FindPage(ref request).GetHome());
            Assert.IsType(type, container.GetGPC(new OzHttpRequestParamsBasic { Session = new OzHttpSession("store-" + name) }));
        }
    }

    // The uninstall queue, which outlives the program: a product in it that is no longer
    // installed leaves it, so the products queued after it are uninstalled.
    [Fact]
    public void AQueuedProductThatIsNoLongerInstalledLeavesTheUninstallQueue()
    {
        var part = new OzProductSoftware();
        part.ProductHeader.Name = "Gone" + Guid.NewGuid().ToString("N")[..6];
        part.ProductHeader.Version = "1.0.0";
        string name = part.NamePlusVersion;

        OzUninstallManager.Instance.Add(part);

        Assert.DoesNotContain(OzUninstallManager.Instance.Select().Query(), p => p.NamePlusVersion == name);
    }

    // An install that updates a boot list moves each library line to the highest version folder
    // that holds the library, whatever order the folders are listed in.
    [Fact]
    public void AnUpdatedBootListNamesTheHighestVersionOfALibrary()
    {
        string root = Path.Combine(Path.GetTempPath(), "oz-bootini-" + Guid.NewGuid().ToString("N"));
        for (int i = 0; i <= 9; i++)
        {
            Directory.CreateDirectory(Path.Combine(root, "v1." + i));
            File.WriteAllText(Path.Combine(root, "v1." + i, "Ozeki.Part.dll"), "");
        }
        string bootIni = Path.Combine(root, "boot.ini");
        File.WriteAllLines(bootIni, new[] { Path.Combine(root, "Starter.exe"), Path.Combine(root, "v1.0", "Ozeki.Part.dll") });
        try
        {
            var action = new OzInstallAction_BootIniCreate { Parts = new OzProductSoftware[0], ExeToStartPath = Path.Combine(root, "Starter.exe"), BootIniPathPrefix = root, BootIniPath = "boot.ini" };
            action.Build();
            action.InstallTo(p => p, p => p);
            Assert.Equal(Path.Combine(root, "v1.9", "Ozeki.Part.dll"), File.ReadAllLines(bootIni)[1]);
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
