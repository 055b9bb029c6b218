using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the game through the example's scenes, as a player would, on a save of its own.
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Static, so one server serves every test of every derived class.
    /// </summary>
    protected static readonly TimeServer server = Scenes.StartTimeServer();

    protected readonly StringWriter output = new StringWriter();
    protected readonly Player player;
    /// <summary>
    /// A save file of its own per test, so no test starts on another's progress. Dispose deletes
    /// it.
    /// </summary>
    readonly string prefs = Path.Combine(Path.GetTempPath(), "mine-test-" + Guid.NewGuid() + ".json");

    protected GameTest()
    {
        Scenes.ServerUrl = server.Url;
        System.Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", prefs);
        GalriTraUtils.AdsLoaded = true;
        StubStore.PayNext = false;
        // A fixed seed, so random outcomes come out the same on every run.
        UnityEngine.Random.InitState(1);
        // Clears objects left by a previous test before the scenes are registered again.
        Host.Reset();
        Scenes.Register();
        player = new Player(output);
    }

    // Starts the game: "Splash", then the mine the save leads to.
    protected void Start()
    {
        player.Start();
    }

    // Quits (which saves) and starts again on the same save.
    protected void Restart()
    {
        // Quitting first writes the save, and only then may Host.Reset drop the objects.
        player.Step("quit");
        Host.Reset();
        Scenes.Register();
        player.Start();
    }

    // Runs the player's lines; returns what the game printed meanwhile.
    protected string Play(params string[] lines)
    {
        // Only text written after this mark is returned.
        var start = output.GetStringBuilder().Length;
        foreach (var line in lines)
            player.Step(line);
        return output.ToString().Substring(start);
    }

    /// <summary>
    /// n counts from 1, as "#1" does in the player's lines. A count past the end throws.
    /// </summary>
    protected static T Find<T>(int n = 1) where T : Component
    {
        return Host.FindAll<T>()[n - 1];
    }

    // A private field of the game's, as the inspector shows it.
    protected static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
            | System.Reflection.BindingFlags.NonPublic).GetValue(target);
    }

    public void Dispose()
    {
        Host.Reset();
        File.Delete(prefs);
    }
}
