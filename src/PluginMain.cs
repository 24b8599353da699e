using System.Collections.Generic;
using ModuleShared;
using StorePlugin.Stores;

namespace StorePlugin;

/// <summary>
/// The class the host creates: it hands the host's services to each store and the stores to the host.
/// </summary>
public class PluginMain(IApplicationWrapper app, IRunningTasksManager tasks)
{
    public List<StoreBase> Stores { get; } = [new PaperHangarStore(app, tasks), new SpigetStore(app, tasks)];
}
