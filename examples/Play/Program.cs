// The start: a console program that plays Unity's part for the game. It registers the scenes (Scenes.cs),
// loads the first one, runs frames, presses keys from an input script and prints the log and the screen.
//   dotnet run --project examples/Play -- [--scene NAME] [--input FILE] [--seconds N]
using System;
using System.Globalization;
using StandIn;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        string scene = Scenes.First, input = null;
        float seconds = 10f;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--scene": scene = args[i + 1]; break;
                case "--input": input = args[i + 1]; break;
                case "--seconds": seconds = float.Parse(args[i + 1], CultureInfo.InvariantCulture); break;
                default: Console.Error.WriteLine("usage: Play [--scene NAME] [--input FILE] [--seconds N]"); return 2;
            }
        }
        Scenes.Register();
        var screen = new ScreenPrinter();
        SceneManager.sceneLoaded += (s, mode) => Console.WriteLine($"[{UnityEngine.Time.unscaledTime:0.00}] scene loaded: {s.name}");
        Host.Load(scene);
        Player.Run(seconds, input == null ? null : InputScript.Read(input), screen.Print);
        Host.Reset();   // quitting, as the player does: every object is destroyed (OnDisable, OnDestroy)
        return 0;
    }
}
