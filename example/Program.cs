// The start: plays Unity's part for the game and no more. It loads the game's assemblies, runs their
// [RuntimeInitializeOnLoadMethod]s in Unity's order, builds the boot scene's objects in code as the scene would
// hold them, and runs frames until the game quits or the frame count given on the command line is reached.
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
        Assembly[] game = new[] { "ZALVETIA", "ZALVETIA.InstructionMachine", "TelroDex" }
            .Select(Assembly.Load).ToArray();

        Debug.Log($"[Start] data folder {data}");
        UnityHost.RegisterScene("Boot", scene =>
        {
            BootScene.Build();
            BootServices.Build();
            BootSceneRest.Build();
            BootMedia.Build();
            BootInput.Build();
            BootInstructions.Build();
            BootChroma.Build();
        });
        UnityHost.RunRuntimeInitializeOnLoadMethods(true, game);
        UnityHost.LoadFirstScene();
        UnityHost.RunRuntimeInitializeOnLoadMethods(false, game);

        int frame = 0;
        while (frame < frames && !UnityHost.QuitRequested)
        {
            UnityHost.RunFrame();
            frame++;
        }
        if (!UnityHost.QuitRequested)
        {
            // The frame count is reached: the window is closed, as a player would, and the game gets its quit.
            Debug.Log($"[Start] closing after {frame} frames");
            Application.Quit();
            UnityHost.RunUntil(() => UnityHost.QuitRequested, 600);
        }
        Debug.Log($"[Start] the game quit{(UnityHost.QuitRequested ? "" : " did not finish")}");
        return 0;
    }
}
