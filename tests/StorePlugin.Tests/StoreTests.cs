/*
 * Runs xUnit checks of both stores against the stub API server, which the static constructor
 * starts before the class is first used. Stores come from PluginMain, as the host gets them, and
 * their names, versions, totals and URLs are compared with data the server is expected to hold.
 * InMemoryCache and SpigetEntry are also checked directly, without the network.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ModuleShared;
using StorePlugin;
using StorePlugin.Stores;
using Xunit;

public class StoreTests
{
    // The stand-in server starts, and the stores are pointed at it, before any store is first used.
    static StoreTests()
    {
        // Port 5081 differs from the stub's default 5080, so a hand-started stub and the tests can
        // listen side by side.
        StoreApiServer.Start("http://127.0.0.1:5081/");
        Environment.SetEnvironmentVariable("HANGAR_API", "http://127.0.0.1:5081/hangar/api/v1");
        Environment.SetEnvironmentVariable("SPIGET_API", "http://127.0.0.1:5081/spiget/v2/");
    }

    class Host : IApplicationWrapper, IRunningTasksManager, IStoreEntryType { }

    static readonly Host host = new();

    /// <summary>
    /// Single throws unless PluginMain's list holds exactly one store of type T; each call builds
    /// fresh stores.
    /// </summary>
    static T Store<T>() => new PluginMain(host, host).Stores.OfType<T>().Single();

    [Fact]
    public async Task HangarSearchFindsMatchingProjectsWithTheirLatestVersion()
    {
        var found = await Store<PaperHangarStore>().Search(host, "chat", 0, 2);

        Assert.Equal(["Chat Guard", "Chat Colors"], found.Records.Select(e => e.Name));
        // The version and download URL must come from the separate versions request, since the
        // server strips versions from project answers.
        Assert.Equal("2.1.0", found.Records[0].Version);
        Assert.Equal("https://example.org/chatguard-2.1.0.jar", found.Records[0].DownloadUrl);
    }

    [Fact]
    public async Task HangarEntryGivesOneProject()
    {
        var entry = await Store<PaperHangarStore>().GetEntry("105");

        Assert.Equal("Warp Signs", entry!.Name);
        Assert.Equal("tobi", entry.AuthorName);
        Assert.Equal("3.0", entry.Version);
    }

    [Fact]
    public async Task HangarNextPageSkipsProjectsWithoutVersionsButCountsThem()
    {
        // The test expects four matches in Total yet only one record on page 1, because a project
        // without versions is dropped from the page but still counted.
        var found = await Store<PaperHangarStore>().Search(host, "chat", 1, 2);

        Assert.Equal(["Chat Bridge"], found.Records.Select(e => e.Name));
        Assert.Equal(4, found.Total);
        Assert.Equal(1, found.Page);
    }

    [Fact]
    public async Task UnknownIdsAndProjectsWithoutVersionsGiveNull()
    {
        Assert.Null(await Store<PaperHangarStore>().GetEntry("999"));
        Assert.Null(await Store<PaperHangarStore>().GetEntry("104"));
        Assert.Null(await Store<SpigetStore>().GetEntry("999"));
    }

    [Fact]
    public void CachedValuesAreGoneAfterTheirLifetime()
    {
        var cache = new InMemoryCache<string, string>(TimeSpan.FromMilliseconds(200));
        cache.Add("a", "kept");

        Assert.True(cache.TryGetValue("a", out var value));
        Assert.Equal("kept", value);
        // Sleeping 300 ms passes the 200 ms lifetime, so the next read finds the entry expired and
        // removes it.
        Thread.Sleep(300);
        Assert.False(cache.TryGetValue("a", out _));
    }

    [Fact]
    public async Task SpigetSearchFindsMatchingResources()
    {
        var found = await Store<SpigetStore>().Search(host, "chat", 0, 2);

        Assert.Equal(["Chat Filter", "Chat Games"], found.Records.Select(e => e.Name));
        Assert.Equal(4, found.Total);
    }

    [Fact]
    public async Task SpigetEntryGivesOneResource()
    {
        var entry = await Store<SpigetStore>().GetEntry("2002");

        Assert.Equal("Chat Games", entry!.Name);
        Assert.Equal("v-7002", entry.Version);
        Assert.Equal(["4"], entry.Categories);
    }

    [Fact]
    public async Task SpigetCategoriesNameTheIds()
    {
        var categories = await Store<SpigetStore>().GetCategories();

        Assert.Equal(["4: Chat", "5: Tools"], categories.Select(c => $"{c.Id}: {c.Name}"));
        Assert.Empty(await Store<PaperHangarStore>().GetCategories());
    }

    [Fact]
    public async Task SpigetStorePagesCountFromZero()
    {
        // The server's pages start at 1 (it skips (page - 1) * size), so store page 1 must reach
        // past the two matches that page 0 gave.
        var found = await Store<SpigetStore>().Search(host, "chat", 1, 2);

        Assert.Equal(["Chat Items"], found.Records.Select(e => e.Name));
    }

    [Fact]
    public void SpigetDownloadAndIconUrlsTakeTheirBranchesInOrder()
    {
        SpigetEntry Entry(SpigetFile file, SpigetIcon icon) =>
            SpigetEntry.From(new() { Id = 7, File = file, Icon = icon, Version = new() { Id = 70 } });

        // The entries go from both sources set, to Url only, to none, showing that ExternalUrl
        // wins over Url and icon Data over its Url.
        var external = Entry(new() { ExternalUrl = "https://example.org/x", Url = "resources/x" }, new() { Data = "aWNvbg==", Url = "data/7.jpg" });
        Assert.Equal("https://example.org/x", external.DownloadUrl);
        Assert.Equal("data:image/jpg;base64,aWNvbg==", external.IconUrl);

        var relative = Entry(new() { Url = "resources/x" }, new() { Url = "data/7.jpg" });
        Assert.Equal(SpigetStore.ResourceBaseURI + "resources/x", relative.DownloadUrl);
        Assert.Equal(SpigetStore.ResourceBaseURI + "data/7.jpg", relative.IconUrl);

        var none = Entry(new(), new());
        // With neither URL the download link is built from resource id 7 and version id 70, and
        // the icon is empty.
        Assert.Equal(SpigetStore.ServerBaseURI + "resources/7/download?version=70", none.DownloadUrl);
        Assert.Equal("", none.IconUrl);
    }
}
