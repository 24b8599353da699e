/*
 * Plain data classes that Json.NET fills from Hangar answers. A search result holds a page of
 * projects and a match count, and a version holds its files. Initialised non-null members stay as
 * empty strings, lists or objects when the JSON leaves them out.
 */
using System.Collections.Generic;

namespace StorePlugin.Stores;

// The parts of Hangar's JSON that PaperHangarStore reads; Json.NET matches the names case-insensitively.

internal class HangarProject
{
    public string Id { get; set; } = "";
    public string Slug { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public HangarNamespace Namespace { get; set; } = new();
    public List<string>? Keywords { get; set; }
    public HangarStats Stats { get; set; } = new();
    public HangarLinks? Links { get; set; }
    public string? LogoUrl { get; set; }
}

internal class HangarNamespace
{
    public string Owner { get; set; } = "";
}

internal class HangarStats
{
    public int Downloads { get; set; }
}

internal class HangarLinks
{
    public string? Source { get; set; }
    public string? Discord { get; set; }
}

internal class HangarVersion
{
    public string Name { get; set; } = "";
    public List<HangarFile> Files { get; set; } = [];
}

internal class HangarFile
{
    public string DownloadUrl { get; set; } = "";
}

internal class HangarSearchResult
{
    /// <summary>
    /// Nullable, so readers must allow for a search answer with no result array.
    /// </summary>
    public List<HangarProject>? Result { get; set; }
    public HangarPagination Pagination { get; set; } = new();
}

internal class HangarPagination
{
    /// <summary>
    /// The number of matches over all pages, not the size of this page; the stub server sets it
    /// from every name match before paging.
    /// </summary>
    public int Count { get; set; }
}
