// Stand-in for the maker's library Zen.Lib (namespace Zen), written here from its callers in src/:
// the mod base class and its log.
using BepInEx;
using BepInEx.Logging;

namespace Zen;

public abstract class ZenMod<T> : BaseUnityPlugin where T : ZenMod<T>
{
    public static T Instance { get; private set; }
    public static ZenLog Log { get; private set; }

    protected virtual void Awake()
    {
        Instance = (T)this;
        Log = new ZenLog(Logger);
        Lib.Config.Config.File = Config;
    }
}

public class ZenLog(ManualLogSource source)
{
    public void Info(object message) => source.Log(LogLevel.Info, message);
    public void Debug(object message) => source.Log(LogLevel.Debug, message);
    public void Error(object message) => source.Log(LogLevel.Error, message);
}

public static class Logging<T> where T : ZenMod<T>
{
    public static void Info(object message) => ZenMod<T>.Log.Info(message);
}
