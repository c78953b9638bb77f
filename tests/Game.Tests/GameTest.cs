using System;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a cleared engine with the start's build list, and drives the game through
/// the same host calls the start's typed commands use.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        Host.Reset();
        UnityEngine.Random.InitState(7);
        GameScenes.Register();
    }

    public void Dispose()
    {
        Assert.Empty(Host.Errors);
        Host.Reset();
    }

    protected static void LoadMap() => Host.Load("MainMap");

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>();

    protected static GameObject Named(string name) => GameObject.Find(name);

    protected static Transform Player => Find<TamplierThirdPersonController>().transform;

    /// <summary>Turns the view by the given degrees with the mouse at the default sensitivity.</summary>
    protected static void TurnDegrees(float yaw, float pitch = 0f)
    {
        float sensitivity = Find<TamplierThirdPersonController>().mouseSensitivity;
        Host.Turn(yaw / sensitivity, -pitch / sensitivity);
    }

    /// <summary>Holds a key for the given seconds, then lets it go.</summary>
    protected static void HoldFor(string key, float seconds)
    {
        Host.Hold(key);
        Host.Wait(seconds);
        Host.Release(key);
        Host.Step();
    }

    protected static bool Drew(string text) => Host.ScreenText().Contains(text, StringComparison.Ordinal);

    protected static int SoundsNamed(string part) => Host.Sounds.Count(s => s.Clip.Contains(part, StringComparison.OrdinalIgnoreCase));
}
