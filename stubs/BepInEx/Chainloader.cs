// Stand-in for BepInEx's plug-in loader: the list of loaded plug-ins, which stubs/Game fills as it loads them.
using System.Collections.Generic;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
}
