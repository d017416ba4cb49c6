// The start: plays Unity's part for the game and no more. It loads the game's assemblies, runs their
// [RuntimeInitializeOnLoadMethod]s in Unity's order, builds the boot scene's objects in code as the scene would
// hold them, and runs frames until the game has started into its world (or quits, or the frame count given on
// the command line is reached); then it closes the game as a player closes its window.
// Usage: dotnet run --project example -- [frames] [--data DIR]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        int frames = 600;
        string data = Path.Combine(Environment.CurrentDirectory, "TelroDexData");
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (int.TryParse(args[i], out int n)) frames = n;
        }

        UnityHost.SetDataFolder(data);
        SceneData.NameLayers();
        Assembly[] game = new[] { "ZALVETIA", "ZALVETIA.InstructionMachine", "TelroDex" }
            .Select(Assembly.Load).ToArray();

        Debug.Log($"[Start] data folder {data}");
        UnityHost.RegisterScene("Boot", scene =>
        {
            BootGame.Build();
            BootProgression.Build();
        });
        BootGame.RegisterScenes();
        UnityHost.RunRuntimeInitializeOnLoadMethods(true, game);
        UnityHost.LoadFirstScene();
        UnityHost.RunRuntimeInitializeOnLoadMethods(false, game);

        int frame = 0;
        // Frames run until the game has started into its world and saved its profile, or the frame count is reached.
        while (frame < frames && !UnityHost.QuitRequested && !BootGame.Done)
        {
            UnityHost.RunFrame();
            frame++;
        }
        if (!UnityHost.QuitRequested)
        {
            // The window is closed, as a player would, and the game gets its quit.
            Debug.Log($"[Start] closing after {frame} frames");
            Application.Quit();
            UnityHost.RunUntil(() => UnityHost.QuitRequested, 600);
        }
        Debug.Log($"[Start] the game quit{(UnityHost.QuitRequested ? "" : " did not finish")}");
        return 0;
    }
}
