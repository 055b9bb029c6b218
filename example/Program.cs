using System;
using UnityEngine;

// The host: what Unity does for the game. Builds the scenes, runs frames in simulated time and
// hands the player's lines from standard input to the game.
public static class Program
{
    public static void Main()
    {
        Host.Logged += text => Console.Error.WriteLine(text);
        var timeServer = Scenes.StartTimeServer();
        Scenes.Register();
        var player = new Player(Console.Out);
        player.Start();
        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null && player.Step(line))
        {
        }
        timeServer.Stop();
    }
}
