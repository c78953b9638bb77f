using UnityEngine;

/// <summary>
/// The build list, as the engine's build settings hold it: 0 MainMenu, 1 MainMap.
/// </summary>
public static class GameScenes
{
    public const string MainMenuPath = "Assets/Scenes/MainMenu.unity";
    public const string MainMapPath = "Assets/Scenes/MainMap.unity";

    public static void Register()
    {
        Host.RegisterScene(MainMenuPath, MainMenuScene.Build);
        Host.RegisterScene(MainMapPath, MainMapScene.Build);
    }
}
