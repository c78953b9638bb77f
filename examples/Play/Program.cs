using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: registers the build list, names the settings file, loads the main menu and turns each
/// typed line into keyboard, mouse and clicks until quit, the end of input or Application.Quit.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host.Output = Console.WriteLine;
        Host.PrefsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Tamplier", "PlayerPrefs.txt");
        GameScenes.Register();
        Host.Load("MainMenu");

        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Console.Write(Host.Run(line));
        }

        // The engine writes the settings when the application closes, however it was closed.
        PlayerPrefs.Save();
    }
}
