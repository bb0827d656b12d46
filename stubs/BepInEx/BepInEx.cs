// Stand-in for BepInEx: the plug-in attribute and base class, as stubs/Game loads them.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin(string GUID, string Name, string Version) : Attribute
{
    public string GUID { get; } = GUID;
    public string Name { get; } = Name;
    public Version Version { get; } = new(Version);
}

public class PluginInfo
{
    public BepInPlugin Metadata { get; set; }
    public BaseUnityPlugin Instance { get; set; }
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        var metadata = GetType().GetCustomAttribute<BepInPlugin>()!;
        // Unlike BepInEx, which uses its configured config folder, this path is relative to the
        // working directory.
        Config = new ConfigFile(Path.Combine("BepInEx", "config", metadata.GUID + ".cfg"), true);
        Logger = new ManualLogSource(metadata.Name);
    }

    public ConfigFile Config { get; }
    protected ManualLogSource Logger { get; }
}
