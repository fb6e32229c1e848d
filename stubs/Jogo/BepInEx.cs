// Stand-in for BepInEx 6 for IL2CPP: the plug-in attribute, the plug-in base class and its log.
// Not the real library: only what the plug-in calls, written from those calls.
using System.Reflection;
using BepInEx.Logging;
using Il2CppInterop.Runtime.InteropTypes;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;

        public string Name { get; }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { Error = 2, Warning = 4, Info = 16 }

    /// <summary>Writes each line to the console with its level and source.</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void Log(LogLevel level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin() => Log = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name);

        public ManualLogSource Log { get; }

        public abstract void Load();

        /// <summary>Creates the component; from then on it gets its Update every frame.</summary>
        public T AddComponent<T>() where T : Il2CppObjectBase, new() => new T();
    }
}

namespace BepInEx.Core.Logging.Interpolation
{
    /// <summary>Only so the namespace exists: this log takes plain strings.</summary>
    public static class Marcador { }
}

namespace Il2CppInterop.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class HideFromIl2CppAttribute : Attribute { }
}
