using UnityEngine;

/// <summary>
/// The main menu scene: one object whose controller builds the whole menu in code.
/// </summary>
public static class MainMenuScene
{
    public static void Build()
    {
        GameObject menu = new GameObject("Main_Menu");
        menu.AddComponent<MainMenuController>().rebuildMenuOnAwake = true;
    }
}
