/*
 * Reads SpigotMC resources through the Spiget REST API and presents them as store entries and
 * categories. Newtonsoft deserializes the JSON into SpigetResource and its nested types. Each
 * resource is wrapped in a SpigetEntry, which works out values such as download URL, icon URL and
 * size on every read. Each of SpigetStore's GetEntry, Search and GetCategories makes one request
 * and returns null or an empty result on a non-success status. API calls are built on
 * ServerBaseURI, and the file and icon paths from responses are joined to ResourceBaseURI.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ModuleShared;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace StorePlugin.Stores;


/// <summary>
/// Category shape read from the categories endpoint. Only id and name carry explicit JSON names,
/// and the other fields default to empty strings.
/// </summary>
internal class SpigetCategory : IStoreCategory
{
    [JsonProperty("id")]
    public string Id { get; set; } = "";
    [JsonProperty("name")]
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string IconUrl { get; set; } = "";
    public string IconName { get; set; } = "";
}

//Data returned when using multiple resources endpoint
public class SpigetResource
{
    #region Properties
    [JsonProperty("id")]
    public int Id { get; set; }
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;
    [JsonProperty("tag")]
    public string Tag { get; set; } = string.Empty;
    [JsonProperty("contributors")]
    public string Contributors { get; set; } = string.Empty;
    /// <summary>
    /// Nested objects and arrays start non-null, so a response that omits them still leaves File,
    /// Icon, Author, Category and Version readable.
    /// </summary>
    [JsonProperty("file")]
    public SpigetFile File { get; set; } = new SpigetFile();
    [JsonProperty("testedVersions")]
    public string[] TestedVersions { get; set; } = [];
    [JsonProperty("links")]
    public Dictionary<string, string> Links { get; set; } = [];
    [JsonProperty("icon")]
    public SpigetIcon Icon { get; set; } = new SpigetIcon();
    [JsonProperty("likes")]
    public int Likes { get; set; }
    [JsonProperty("currency")]
    public string Currency { get; set; } = string.Empty;
    [JsonProperty("rating")]
    public Rating Rating { get; set; }
    [JsonProperty("releaseDate")]
    public int ReleaseDate { get; set; }
    [JsonProperty("updateDate")]
    public int UpdateDate { get; set; }
    [JsonProperty("downloads")]
    public int Downloads { get; set; }
    [JsonProperty("author")]
    public IdEntry Author { get; set; } = new IdEntry();
    [JsonProperty("category")]
    public IdEntry Category { get; set; } = new IdEntry();
    [JsonProperty("version")]
    public SpigetVersion Version { get; set; } = new SpigetVersion();
    [JsonProperty("reviews")]
    public IdEntry[] Reviews { get; set; } = [];
    [JsonProperty("versions")]
    public IdEntry[] Versions { get; set; } = [];
    [JsonProperty("updates")]
    public IdEntry[] Updates { get; set; } = [];
    [JsonProperty("description")]
    public string Description { get; set; } = string.Empty;
    [JsonProperty("documentation")]
    public string Documentation { get; set; } = string.Empty;
    [JsonProperty("external")]
    public bool External { get; set; }
    [JsonProperty("sourceCodeLink")]
    public string SourceCodeLink { get; set; } = string.Empty;
    [JsonProperty("donationLink")]
    public string DonationLink { get; set; } = string.Empty;
    [JsonProperty("premium")]
    public bool Premium { get; set; }
    [JsonProperty("price")]
    public int Price { get; set; }
    public override string ToString()
    {
        return $"{Name} ({Id})";
    }
    #endregion
}

public class SpigetFile
{
    [JsonProperty("type")]
    public string Type { get; set; } = string.Empty;
    [JsonProperty("size")]
    public decimal Size { get; set; }
    [JsonProperty("sizeUnit")]
    public string SizeUnit { get; set; } = string.Empty;
    [JsonProperty("url")]
    public string Url { get; set; } = string.Empty;
    [JsonProperty("externalUrl")]
    public string ExternalUrl { get; set; } = string.Empty;
}

public class Rating
{
    [JsonProperty("count")]
    public int Count { get; set; }
    [JsonProperty("average")]
    public decimal Average { get; set; }
}

public class SpigetIcon
{
    [JsonProperty("url")]
    public string Url { get; set; } = string.Empty;
    [JsonProperty("data")]
    public string Data { get; set; } = string.Empty;
}

public class IdEntry
{
    [JsonProperty("id")]
    public int Id { get; set; }
}

public class SpigetVersion
{
    [JsonProperty("id")]
    public int Id { get; set; }
    [JsonProperty("uuid")]
    public string UUID { get; set; } = string.Empty;
}


internal class SpigetEntry : IStoreEntry
{
    [JsonIgnore]
    internal readonly SpigetResource res;
    /// <summary>
    /// Fills the settable list and URL properties with empty values, so none is null before a
    /// caller sets it.
    /// </summary>
    public SpigetEntry(SpigetResource spigetResource)
    {
        res = spigetResource;
        Dependencies = [];
        Provides = [];
        SourceUrl = "";
        ScreenshotUrls = [];
        InstalledVersion = "";
    }
    public string Id => res.Id.ToString();
    public string Slug => res.Id.ToString();
    public string Name => res.Name;
    /// <summary>
    /// The short tag line serves as both the description and the only tag.
    /// </summary>
    public string Description => res.Tag;
    public string Version => res.Version.UUID;
    public string AuthorName => ""; // No response when listing multiple
    public string AuthorId => res.Author.Id.ToString();
    public string[] Tags => [res.Tag];
    public string[] Categories => [res.Category.Id.ToString()]; // Ids Look up in categories
    public string[] Dependencies { get; }
    public string[] Provides { get; }
    public int DownloadCount => res.Downloads;

    public string DownloadUrl
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(res.File?.ExternalUrl))
                return res.File.ExternalUrl;
            if (string.IsNullOrWhiteSpace(res.File?.Url))
                return $"{SpigetStore.ServerBaseURI}resources/{Id}/download?version={res.Version.Id}";
            else
                return SpigetStore.ResourceBaseURI + res.File.Url;
        }
    }

    public string SourceUrl { get; set; }

    public string IconUrl
    {
        get
        {
            // Inline base64 icon data is preferred and returned as a data URI labelled JPEG. Only
            // when there is no data is the URL path joined to ResourceBaseURI, and with neither
            // the result is an empty string.
            if (string.IsNullOrWhiteSpace(res.Icon.Data))
            {
                if (string.IsNullOrWhiteSpace(res.Icon.Url))
                    return string.Empty;
                else
                    return SpigetStore.ResourceBaseURI + res.Icon.Url;
            }
            else
                return "data:image/jpg;base64," + res.Icon.Data;
        }
    }

    /// <summary>
    /// Built from a fixed SpigotMC address rather than ResourceBaseURI, though both give the same
    /// prefix.
    /// </summary>
    public string DiscussionUrl => "https://www.spigotmc.org/resources/" + Id;
    public string[] ScreenshotUrls { get; set; }
    public int? RatingStars { get; set; }
    /// <summary>
    /// Reports the resource's like count, not Rating.Count; RatingStars is a plain settable
    /// property that starts null.
    /// </summary>
    public int? RatingCount => res.Likes;
    /// <summary>
    /// The size is turned from sizeUnit into kilobytes and rounded up, so 1.2 MB gives 1229.
    /// </summary>
    public int SizeKB => (int)Math.Ceiling(res.File.Size * (res.File.SizeUnit switch { "MB" => 1024, "GB" => 1024 * 1024, _ => 1 }));
    public bool IsInstalled { get; set; }
    public string InstalledVersion { get; set; }
    public DateTime? InstalledDate { get; set; }
    public bool Disabled { get; set; }
    public bool AutoUpdate { get; set; }

    public override string ToString()
    {
        return Name + " (" + Id + ")";
    }

    /// <summary>
    /// Static factory matching Func&lt;SpigetResource, SpigetEntry&gt;, so Search can pass it to
    /// Select as a method group.
    /// </summary>
    public static SpigetEntry From(SpigetResource res)
    {
        return new(res);
    }
}

/// <summary>
/// Spiget's index of SpigotMC resources, for browsing only: it has no install code.
/// </summary>
internal class SpigetStore(IApplicationWrapper app, IRunningTasksManager tasks) : StoreBase(app, tasks)
{
    /// <summary>
    /// Read once at type initialization; a SPIGET_API override must end with a slash, because paths
    /// such as resources/ are appended directly.
    /// </summary>
    public static readonly string ServerBaseURI = Environment.GetEnvironmentVariable("SPIGET_API") ?? "https://api.spiget.org/v2/";
    /// <summary>
    /// Prefix for the relative file and icon paths in Spiget responses, used by SpigetEntry.
    /// </summary>
    public static readonly string ResourceBaseURI = "https://www.spigotmc.org/";
    public override string Name => "Spiget";
    public override string Description => "Spiget lists the resources on SpigotMC for your Minecraft server";
    public override string LogoUrl => "https://spiget.org/favicon.ico";
    public override string BrandColor1 => "#ed8106";
    public override string BrandColor2 => "#000";
    public override string BrandColor3 => "#fff";

    public override async Task<IStoreEntry?> GetEntry(string id)
    {
        // Each call makes a fresh request, since there is no cache here as there is in the Hangar
        // store, and any non-success status gives null.
        var response = await HttpClient.GetAsync($"{ServerBaseURI}resources/{id}");
        if (!response.IsSuccessStatusCode)
            return null;
        var resource = JsonConvert.DeserializeObject<SpigetResource>(await response.Content.ReadAsStringAsync());
        // A body that deserializes to null, such as a literal null, also gives null.
        return resource == null ? null : SpigetEntry.From(resource);
    }

    /// <summary>
    /// Spiget counts pages from 1 where the store counts from 0, and reports only the number of
    /// pages, so the total is that number times pageSize.
    /// </summary>
    public override async Task<PagedStoreRecords> Search(IStoreEntryType entryType, string searchTerm, int page = 0, int pageSize = 50)
    {
        // The search term is escaped as a path segment; page 0 with pageSize 50 requests
        // size=50&page=1.
        var response = await HttpClient.GetAsync($"{ServerBaseURI}search/resources/{Uri.EscapeDataString(searchTerm)}?size={pageSize}&page={page + 1}");
        if (!response.IsSuccessStatusCode)
            return PagedStoreRecords.Empty;
        // A body that deserializes to null becomes an empty list, so the mapping below still runs.
        var resources = JsonConvert.DeserializeObject<List<SpigetResource>>(await response.Content.ReadAsStringAsync()) ?? [];
        // Only the first X-Page-Count value is read, and a missing or non-numeric header gives 0.
        // With 7 pages and pageSize 50 the reported total is 350, which is an upper bound when the
        // last page is partial.
        var pageCount = response.Headers.TryGetValues("X-Page-Count", out var pages) && int.TryParse(pages.First(), out var count) ? count : 0;
        return new PagedStoreRecords(pageCount * pageSize, page, pageSize, [.. resources.Select(SpigetEntry.From)]);
    }

    public override async Task<List<IStoreCategory>> GetCategories()
    {
        var response = await HttpClient.GetAsync($"{ServerBaseURI}categories");
        if (!response.IsSuccessStatusCode)
            return [];
        var categories = JsonConvert.DeserializeObject<List<SpigetCategory>>(await response.Content.ReadAsStringAsync());
        // A null result becomes empty, and the spread copies the SpigetCategory items into a
        // List<IStoreCategory>.
        return [.. categories ?? []];
    }
}
