// The host's part, which Unity plays for the game: it builds the scenes, runs frames of 1/30 s and
// passes on what the player types, one command a line (see README).
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Engine.Reset();
        Start();
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
            Host.Run(line);
    }

    // Points Application.dataPath at the game's Assets, hooks up the scene builder and opens the menu.
    public static void Start()
    {
        Application.dataPath = FindAssets();
        Engine.SceneBuilder = Scenes.Build;
        Application.LoadLevel("_MainMenu");
        Host.Frames(1);
    }

    static string FindAssets()
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
            {
                string path = Path.Combine(d.FullName, "002_Assets", "src", "Assets");
                if (Directory.Exists(path)) return path;
            }
        return "";
    }
}
