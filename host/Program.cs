using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The console host: builds a scene, then reads one command a line from standard input and prints
/// the screen after each. Logs go to standard error.
///   dotnet run --project host [-- --scene RunnerWorkbench] [--story PATH] [--data DIR]
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string scene = "Main";
        string storyPath = MainScene.DefaultStoryPath;
        string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".train-des-reves");
        for (int i = 0; i < args.Length; i += 2)
        {
            // An option without its value is a usage error too.
            switch (i + 1 < args.Length ? args[i] : null)
            {
                case "--scene": scene = args[i + 1]; break;
                case "--story": storyPath = args[i + 1]; break;
                case "--data": data = args[i + 1]; break;
                default:
                    Console.Error.WriteLine("Usage: Host [--scene Main|RunnerWorkbench] [--story PATH] [--data DIR]");
                    return 2;
            }
        }
        Directory.CreateDirectory(data);
        Application.persistentDataPath = Path.GetFullPath(data);
        if (scene == "RunnerWorkbench")
        {
            EngineHost.LoadScene("RunnerWorkbench", RunnerScenes.BuildWorkbenchScene);
        }
        else
        {
            MainScene.Build(File.ReadAllText(storyPath));
        }
        EngineHost.Run(1);
        Console.WriteLine(ScreenPrinter.Print());

        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit")
            {
                break;
            }
            if (line.StartsWith("#"))
            {
                // A comment, as in a file of commands piped in: shown, not run.
                Console.WriteLine(line);
                continue;
            }
            Console.WriteLine("> " + line.Trim());
            Console.WriteLine(Commands.Run(line));
        }
        return 0;
    }
}
