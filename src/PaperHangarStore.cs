/*
 * Turns Hangar plugin projects into store entries by calling the Hangar REST API and pairing each
 * project with one version in a PaperHangarEntry, which maps them onto IStoreEntry. GetEntry
 * fetches a project by id and Search fetches a page of projects. Both then request that project's
 * versions with limit=1 and use the first version returned. Both share EntryCache, so an entry
 * built by one is reused by the other. A project whose version request fails or lists no versions
 * yields no entry.
 */
using System;
using Newtonsoft.Json;
using ModuleShared;
using SQLite;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Unity;

namespace StorePlugin.Stores;

internal class PaperHangarEntry : IStoreEntry
{
    /// <summary>
    /// Project and VersionInfo are excluded from JSON, so a serialized entry holds only the
    /// flattened IStoreEntry values read from them.
    /// </summary>
    [JsonIgnore]
    internal HangarProject Project;
    [JsonIgnore]
    internal HangarVersion VersionInfo;
    public PaperHangarEntry(HangarProject project, HangarVersion version)
    {
        Project = project;
        VersionInfo = version;
        InstalledVersion = "";
    }
    public string Id => Project.Id;
    public string Slug => Project.Slug;
    public string Name => Project.Name;
    public string Description => Project.Description;
    public string Version => VersionInfo.Name;
    /// <summary>
    /// Author name and author id both come from the namespace owner, so for Hangar entries the two
    /// are always equal.
    /// </summary>
    public string AuthorName => Project.Namespace.Owner;
    public string AuthorId => Project.Namespace.Owner;
    public string[] Tags => Project.Keywords?.ToArray() ?? [];
    public string[] Categories => [];
    public string[] Dependencies => [];
    public string[] Provides => [];
    public int DownloadCount => Project.Stats.Downloads;
    /// <summary>
    /// Only the first file of the version is used; a version with no files gives an empty string.
    /// </summary>
    public string DownloadUrl => VersionInfo.Files.FirstOrDefault()?.DownloadUrl ?? "";
    public string SourceUrl => Project.Links?.Source ?? "";
    public string IconUrl => Project.LogoUrl ?? "";
    /// <summary>
    /// Links is null-checked here as in SourceUrl, so a project without links gives an empty string.
    /// </summary>
    public string DiscussionUrl => Project.Links?.Discord ?? "";
    public string[] ScreenshotUrls => [];
    public int? RatingStars => null;
    public int? RatingCount => null;
    public int SizeKB => 0;
    public bool IsInstalled { get; set; }
    public string InstalledVersion { get; set; }
    public DateTime? InstalledDate { get; set; }
    public bool Disabled { get; set; }
    public bool AutoUpdate { get; set; }

}


internal class PaperHangarStore(IApplicationWrapper app, IRunningTasksManager tasks) : StoreBase(app, tasks)
{
    /// <summary>
    /// Shared by GetEntry and Search, built with a 15-minute span, and keyed by the id each entry
    /// was fetched with.
    /// </summary>
    private readonly InMemoryCache<string, PaperHangarEntry> EntryCache = new(TimeSpan.FromMinutes(15));
    /// <summary>
    /// Read once when the type initializes; a HANGAR_API override must have no trailing slash,
    /// because every request appends a path starting with a slash.
    /// </summary>
    private static readonly string ApiBase = Environment.GetEnvironmentVariable("HANGAR_API") ?? "https://hangar.papermc.io/api/v1";
    public override string Name => "Hangar";
    public override string Description => "Hangar allows you to find and download the best Paper plugins, Velocity plugins or Waterfall plugins for your Minecraft server";
    public override string LogoUrl => "https://hangar.papermc.io/_nuxt/hangar-logo.DNKyJEtq.svg";
    public override string BrandColor1 => "#3371ed";
    public override string BrandColor2 => "#000";
    public override string BrandColor3 => "#fff";
    public override bool CanInstall => true;
    public override bool CanUninstall => true;
    public override bool CanUpdate => true;
    public override bool CanEnableDisable => true;
    public override bool Unavailable => true;

    public override async Task<IStoreEntry?> GetEntry(string id)
    {
        // project metadata
        if (EntryCache.TryGetValue(id, out PaperHangarEntry? entry))
            return entry;
        // On a cache miss, two requests follow: project metadata, then versions. A failure at
        // either step returns null and caches nothing.
        var infoResponse = await HttpClient.GetAsync($"{ApiBase}/projects/{id}");
        if (!infoResponse.IsSuccessStatusCode)
            return null;

        var infoContent = await infoResponse.Content.ReadAsStringAsync();
        var info = JsonConvert.DeserializeObject<HangarProject>(infoContent);
        if (info == null)
            return null;

        // version 
        var versionResponse = await HttpClient.GetAsync($"{ApiBase}/projects/{id}/versions?limit=1");
        if (!versionResponse.IsSuccessStatusCode)
            return null;

        var versionContent = await versionResponse.Content.ReadAsStringAsync();
        var version = JsonConvert.DeserializeObject<List<HangarVersion>>(versionContent);
        if (version == null || version.Count == 0)
            return null;

        entry = new(info, version[0]);
        EntryCache.Add(id, entry);
        return entry;
    }

    public override async Task<PagedStoreRecords> Search(IStoreEntryType entryType, string searchTerm, int page = 0, int pageSize = 50)
    {
        // offset is page times pageSize, so page 2 with pageSize 50 starts at result 100; the
        // search term is URL-escaped into the query.
        var response = await HttpClient.GetAsync($"{ApiBase}/projects/search?query={Uri.EscapeDataString(searchTerm)}&limit={pageSize}&offset={(page * pageSize)}");
        if (!response.IsSuccessStatusCode)
            return PagedStoreRecords.Empty;
        var content = await response.Content.ReadAsStringAsync();
        HangarSearchResult? data = JsonConvert.DeserializeObject<HangarSearchResult>(content);
        if (data == null || data.Result == null)
            return PagedStoreRecords.Empty;

        List<IStoreEntry> results = [];
        foreach (HangarProject res in data.Result)
        {
            // Cached projects skip the version request; each uncached result costs one extra
            // request inside this loop.
            if (EntryCache.TryGetValue(res.Id, out PaperHangarEntry? entry))
            {
                results.Add(entry);
                continue;
            }

            // project version
            var versionResponse = await HttpClient.GetAsync($"{ApiBase}/projects/{res.Id}/versions?limit=1");
            if (!versionResponse.IsSuccessStatusCode)
                continue;

            var versionContent = await versionResponse.Content.ReadAsStringAsync();
            var versions = JsonConvert.DeserializeObject<List<HangarVersion>>(versionContent);
            if (versions == null || versions.Count == 0)
                continue;

            entry = new(res, versions[0]);
            EntryCache.Add(res.Id, entry);
            results.Add(entry);
        }
        // The total comes from the response's pagination count rather than from results, so
        // dropped projects do not lower it.
        return new PagedStoreRecords(data.Pagination.Count, page, pageSize, results);
    }
}
