/*
 * Starts the game process once per Run call in a new temporary folder, feeds it the commands on
 * standard input, and keeps its standard output as Output and its standard error as Log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ZenCompass.Tests;

// Runs stubs/Game as a user does: typed commands in, what it prints and logs out
internal class GameRun
{
    public readonly string Folder = Directory.CreateTempSubdirectory("zencompass").FullName;
    public string Output = "", Log = "";

    public string ConfigFile => Path.Combine(Folder, "BepInEx", "config", "ZenDragon.ZenCompass.cfg");

    public GameRun Run(params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Game.dll")])
        {
            WorkingDirectory = Folder, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        using var game = Process.Start(start)!;
        game.StandardInput.Write(string.Join("\n", commands) + "\n");
        // Closing input gives the game end of input, so it stops after the last command.
        game.StandardInput.Close();
        // Standard error is read in the background while standard output is read to its end, so
        // neither pipe can fill up and stall the process.
        var log = game.StandardError.ReadToEndAsync();
        Output = game.StandardOutput.ReadToEnd();
        Log = log.Result;
        game.WaitForExit();
        return this;
    }

    public string[] Lines(string start) => Output.Split('\n').Where(l => l.StartsWith(start)).Select(l => l.TrimEnd()).ToArray();

    // Each `show` line, as key=value pairs
    public List<Dictionary<string, string>> Shows =>
        Output.Split('\n').Where(l => l.StartsWith("visible=") || l.StartsWith("compass=")).Select(line => line.TrimEnd().Split(' ').Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p[1])).ToList();
}
