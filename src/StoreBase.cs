using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using ModuleShared;

namespace StorePlugin.Stores;

/// <summary>
/// A plugin store the host lists: its branding, the actions it supports, and its search and lookup.
/// </summary>
public abstract class StoreBase(IApplicationWrapper app, IRunningTasksManager tasks)
{
    protected static readonly HttpClient HttpClient = new();
    public abstract string Name { get; }
    public abstract string Description { get; }
    public abstract string LogoUrl { get; }
    public abstract string BrandColor1 { get; }
    public abstract string BrandColor2 { get; }
    public abstract string BrandColor3 { get; }
    public virtual bool CanInstall => false;
    public virtual bool CanUninstall => false;
    public virtual bool CanUpdate => false;
    public virtual bool CanEnableDisable => false;
    public virtual bool Unavailable => false;
    public abstract Task<IStoreEntry?> GetEntry(string id);
    public abstract Task<PagedStoreRecords> Search(IStoreEntryType entryType, string searchTerm, int page = 0, int pageSize = 50);

    /// <summary>
    /// The categories behind the ids in the store's entries; none unless the store has them.
    /// </summary>
    public virtual Task<List<IStoreCategory>> GetCategories() => Task.FromResult<List<IStoreCategory>>([]);
}

/// <summary>
/// The kind of entry a search asks for; the host hands it in.
/// </summary>
public interface IStoreEntryType { }

public interface IStoreCategory
{
    string Id { get; }
    string Name { get; }
    string Description { get; }
    string IconUrl { get; }
    string IconName { get; }
}

public interface IStoreEntry
{
    string Id { get; }
    string Slug { get; }
    string Name { get; }
    string Description { get; }
    string Version { get; }
    string AuthorName { get; }
    string AuthorId { get; }
    string[] Tags { get; }
    string[] Categories { get; }
    string[] Dependencies { get; }
    string[] Provides { get; }
    int DownloadCount { get; }
    string DownloadUrl { get; }
    string SourceUrl { get; }
    string IconUrl { get; }
    string DiscussionUrl { get; }
    string[] ScreenshotUrls { get; }
    int? RatingStars { get; }
    int? RatingCount { get; }
    int SizeKB { get; }
    bool IsInstalled { get; set; }
    string InstalledVersion { get; set; }
    DateTime? InstalledDate { get; set; }
    bool Disabled { get; set; }
    bool AutoUpdate { get; set; }
}

/// <summary>
/// One page of a search: Total counts every match the store reports, not only the records on this page.
/// </summary>
public record PagedStoreRecords(int Total, int Page, int PageSize, List<IStoreEntry> Records)
{
    public static readonly PagedStoreRecords Empty = new(0, 0, 0, []);
}
