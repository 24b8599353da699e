// The host's part and no more: creates PluginMain with stand-in host services, picks a store by
// name and runs one job from the arguments, asking for pages of two entries.
// Usage: hangar|spiget search TERM [PAGE] | hangar|spiget entry ID | spiget categories
using System;
using System.Linq;
using ModuleShared;
using Newtonsoft.Json;
using StorePlugin;
using StorePlugin.Stores;

var host = new Host();
var store = new PluginMain(host, host).Stores.FirstOrDefault(s => s.Name.Equals(args.ElementAtOrDefault(0), StringComparison.OrdinalIgnoreCase));
if (store == null || args.Length < 2)
{
    Console.WriteLine("Usage: hangar|spiget search TERM [PAGE] | hangar|spiget entry ID | spiget categories");
    return 1;
}
Console.WriteLine($"{store.Name}: install {store.CanInstall}, uninstall {store.CanUninstall}, update {store.CanUpdate}, enable/disable {store.CanEnableDisable}, unavailable {store.Unavailable}");
switch (args[1])
{
    case "search":
        var found = await store.Search(host, args.ElementAtOrDefault(2) ?? "", int.Parse(args.ElementAtOrDefault(3) ?? "0"), 2);
        Console.WriteLine($"Page {found.Page}: {found.Records.Count} entries, {found.Total} in all");
        found.Records.ForEach(Print);
        break;
    case "entry":
        var entry = await store.GetEntry(args.ElementAtOrDefault(2) ?? "");
        if (entry == null)
            Console.WriteLine("Nothing found.");
        else
            Print(entry);
        break;
    case "categories":
        foreach (var category in await store.GetCategories())
            Console.WriteLine($"{category.Id}: {category.Name}");
        break;
}
return 0;

static void Print(IStoreEntry entry) => Console.WriteLine(JsonConvert.SerializeObject(entry, Formatting.Indented));

/// <summary>
/// Stand-in for the host's services and the entry type it asks for.
/// </summary>
class Host : IApplicationWrapper, IRunningTasksManager, IStoreEntryType { }
