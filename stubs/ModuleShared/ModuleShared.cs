// Stand-in for the host panel's own library, ModuleShared, which is not published: only the host
// services that the plugin's constructors take, with no members, since no line calls one.
namespace ModuleShared;

public interface IApplicationWrapper { }

public interface IRunningTasksManager { }
