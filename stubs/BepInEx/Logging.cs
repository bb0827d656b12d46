// Stand-in for BepInEx's logging: a log source whose Info and more severe lines go to the console (standard error).
using System;

namespace BepInEx.Logging;

[Flags]
public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32 }

public class ManualLogSource(string sourceName)
{
    public void Log(LogLevel level, object data)
    {
        if (level <= LogLevel.Info) Console.Error.WriteLine($"[{level,-7}:{sourceName,10}] {data}");
    }
}
