/*
 * Drives the main menu, pause menu, HUD, death sequence, ambient audio and grail ending through
 * clicks, sliders, key presses and simulated time. Results are read from Screen, AudioListener,
 * PlayerPrefs, the active scene's name, audio sources and drawn text. To test saved settings,
 * TempPrefs points Host.PrefsPath at a new file; Restart then resets the engine with that same
 * path, so the next load must read back what the first session saved. Each test that makes a prefs
 * file deletes its folder at the end.
 */
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuAndScreenTests : GameTest
{
    private static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>
    /// Finds the child with the given name under the ambient audio component and returns its
    /// AudioSource.
    /// </summary>
    private static AudioSource AmbientSource(string name) => Find<TamplierAmbientAudio>().transform.Find(name).GetComponent<AudioSource>();

    private static string TempPrefs()
    {
        // A GUID folder gives each test a fresh file that no earlier run wrote.
        string path = Path.Combine(Path.GetTempPath(), "menu-tests-" + System.Guid.NewGuid().ToString("N"), "PlayerPrefs.txt");
        Host.PrefsPath = path;
        return path;
    }

    // A new start: the engine is cleared and reads the same settings file again.
    private static void Restart(string prefsPath)
    {
        Host.Reset();
        Host.PrefsPath = prefsPath;
        // Registers the scenes again after the reset, as the GameTest constructor does.
        GameScenes.Register();
    }

    [Fact]
    public void MainMenu_AppliesSavesAndRestoresSettings_ThenPlays()
    {
        string prefs = TempPrefs();
        Host.Load("MainMenu");
        Assert.True(Host.Click("Настройки"));
        // One click produces exactly one hover sound and one press sound.
        Assert.Equal(1, SoundsNamed("Menu_Hover_Click"));
        Assert.Equal(1, SoundsNamed("Menu_Press_Click"));
        Host.Wait(0.5f);
        // The label settles on the highlight tint (green 0.86) from its resting 0.74.
        Assert.Equal(0.86f, Named("Settings_Button").GetComponentInChildren<Text>().color.g, 2);
        Assert.True(Drew("Разрешение"));

        Host.Set("Resolution_Dropdown", "1920 x 1080");
        Host.Set("Volume_Slider", "0.4");
        Host.Set("Mouse_Sensitivity_Slider", "0.15");
        Host.Set("Fullscreen_Toggle", "on");
        // Each control takes effect as soon as it is set: Screen and AudioListener change before
        // any button confirms them.
        Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Equal(0.4f, AudioListener.volume, 3);
        // A volume of 0.4 is shown as "40%".
        Assert.True(Drew("40%"));

        Host.Click("Назад");
        Assert.False(Drew("Разрешение"));
        Host.Click("Выйти");
        Assert.True(Host.QuitRequested);

        Restart(prefs);
        Host.Load("MainMenu");
        // After the reset, loading the menu restores the saved resolution, fullscreen and volume
        // from the file.
        Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Equal(0.4f, AudioListener.volume, 3);
        Host.Click("Играть");
        Assert.Equal("MainMap", Scene);
        // The sensitivity set in the main menu carries over to the controller on the map.
        Assert.Equal(0.15f, Find<TamplierThirdPersonController>().mouseSensitivity, 3);
        Directory.Delete(Path.GetDirectoryName(prefs), true);
    }

    [Fact]
    public void MainMenu_ResolutionMatch_ExactElseClosest_DuplicatesCollapsed()
    {
        Host.Load("MainMenu");
        Host.Click("Настройки");
        // The host lists 1280x720 twice (60 and 144 Hz): the dropdown keeps one of them.
        Assert.True(Drew("\"1280 x 720\" (1 of 3)"));

        (int, int) Restored(int width, int height)
        {
            // Writes the saved size straight into the prefs keys, reloads the menu and returns the
            // size it applied.
            PlayerPrefs.SetInt("Tamplier.ResolutionWidth", width);
            PlayerPrefs.SetInt("Tamplier.ResolutionHeight", height);
            Host.Load("MainMenu");
            return (Screen.width, Screen.height);
        }

        Assert.Equal((1600, 900), Restored(1600, 900));
        // 1366 x 768 has no exact entry, so the menu uses 1280 x 720; likewise 1800 x 1000 becomes
        // 1920 x 1080.
        Assert.Equal((1280, 720), Restored(1366, 768));
        Assert.Equal((1920, 1080), Restored(1800, 1000));
    }

    [Fact]
    public void Death_WarpsThenLoadsMainMenuAfterDelay()
    {
        LoadMap();
        PlayerHealth health = Find<PlayerHealth>();
        // 100 - 30 + 10 = 80.
        health.Damage(30);
        health.Heal(10);
        Host.Step();
        Assert.True(Drew("80/100 HP"));

        health.Damage(80);
        Host.Step();
        Assert.Equal(1, SoundsNamed("Time_Loop_Death"));
        Assert.True(Drew("rgba(0.50,0.75,1.00"));
        // At 2.1 s the map is still loaded; by 2.3 s the menu has loaded, so the delay falls
        // between the two.
        Host.Wait(2.1f);
        Assert.Equal("MainMap", Scene);
        Host.Wait(0.2f);
        Assert.Equal("MainMenu", Scene);
    }

    [Fact]
    public void DamageFlash_FollowsAPlayerHealthThatComesLater()
    {
        LoadMap();
        Object.Destroy(Find<PlayerHealth>());
        Host.Step();
        PlayerHealth late = Player.gameObject.AddComponent<PlayerHealth>();
        // A frame passes both after the removal and after the new component is added, before
        // damage is dealt; the red flash shows the HUD has found the new PlayerHealth.
        Host.Step();
        late.Damage(10);
        Host.Step();

        Assert.True(Drew("rgba(0.86,0.00,0.00"));
    }

    [Fact]
    public void Death_DiesOnceAndLoadsOnce_EvenWhenPausedDuringTheDelay()
    {
        LoadMap();
        PlayerHealth health = Find<PlayerHealth>();
        int died = 0;
        int loads = 0;
        health.Died += _ => died++;
        // Counts output lines that start with "scene:" as scene loads.
        Host.Output = line => loads += line.StartsWith("scene:") ? 1 : 0;

        health.Damage(150);
        health.Damage(10);
        health.Heal(50);
        // The extra damage and the heal after death leave health at 0.
        Assert.Equal(0, health.CurrentHealth);
        Host.Press("escape");
        Assert.Equal(0f, Time.timeScale);
        Host.Wait(3f);

        Assert.Equal((1, 1), (died, loads));
        Assert.Equal("MainMenu", Scene);
        Assert.False(TamplierPauseMenu.IsPaused);
        // Even though the game was paused during the delay, the death still loads the menu once.
        // It also clears the pause, restores timeScale 1 and unlocks the cursor.
        Assert.Equal((1f, CursorLockMode.None), (Time.timeScale, Cursor.lockState));
    }

    [Fact]
    public void Hud_ShowsHealthCurseBeamChargesAndPrompts()
    {
        LoadMap();
        Host.Step();
        Assert.True(Drew("100/100 HP"));
        Assert.True(Drew("Проклятье 0/100"));
        // With no beam charges, the G prompt is not drawn.
        Assert.False(Drew("G: Лучи"));

        Find<PlayerHealth>().Damage(40);
        Find<PlayerCurse>().AddCurse(30);
        Find<PlayerLootInventory>().ApplyLoot(LootOrbType.BeamCharge);
        Find<PlayerLootInventory>().ApplyLoot(LootOrbType.BeamCharge);
        Host.Step();
        Assert.True(Drew("60/100 HP"));
        Assert.True(Drew("Проклятье 30/100"));
        Assert.True(Drew("G: Лучи 2"));
        Host.Press("g");
        // Pressing g uses one of the two charges.
        Assert.True(Drew("G: Лучи 1"));

        Assert.False(Drew("E - говорить"));
        HoldFor("w", 3.5f);
        // 3.5 s of walking brings the player within talking range; backing away for 2 s removes
        // the prompt.
        Assert.True(Drew("E - говорить"));
        HoldFor("s", 2f);
        Assert.False(Drew("E - говорить"));
    }

    [Fact]
    public void Pause_EscapeShowsMenu_SliderApplies_ContinueResumes_ExitLoadsMenu()
    {
        LoadMap();
        Host.Press("escape");
        Assert.True(Drew("Пауза"));
        Vector3 before = Player.position;
        HoldFor("w", 0.5f);
        // While paused, holding w leaves the position exactly unchanged.
        Assert.Equal(before, Player.position);

        // Slider 0 sets master volume: the value applies at once and is saved under the
        // MasterVolume key.
        Host.Slider(0, 0.5f);
        Assert.Equal(0.5f, AudioListener.volume, 3);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("Tamplier.MasterVolume"), 3);

        Assert.True(Host.Click("Продолжить"));
        Host.Step();
        Assert.False(Drew("Пауза"));
        HoldFor("w", 0.5f);
        Assert.NotEqual(before, Player.position);

        Host.Press("escape");
        Assert.True(Host.Click("Выйти в меню"));
        Assert.Equal("MainMenu", Scene);
    }

    [Fact]
    public void Pause_SettingsRoundTrip_ReadBackByNextMapAndAmbience()
    {
        string prefs = TempPrefs();
        LoadMap();
        Host.Press("escape");
        Host.Slider(1, 0.3f);
        Host.Slider(2, 0.2f);
        Host.Slider(3, 0.2f);
        // Each source's volume is its own base level times the slider: 0.22 × 0.3 = 0.066 for
        // music, 0.34 × 0.2 = 0.068 for the forest.
        Assert.Equal(0.22f * 0.3f, AmbientSource("Menu_Ambient_Music_Source").volume, 3);
        Assert.Equal(0.34f * 0.2f, AmbientSource("Forest_Ambience_Source").volume, 3);
        Assert.Equal(0.2f, Find<TamplierThirdPersonController>().mouseSensitivity, 3);

        Restart(prefs);
        LoadMap();
        Host.Step();
        Assert.Equal(0.22f * 0.3f, AmbientSource("Menu_Ambient_Music_Source").volume, 3);
        // On the reloaded map, the wolf source uses the saved ambience level: 0.48 × 0.2 = 0.096.
        Assert.Equal(0.48f * 0.2f, AmbientSource("Wolf_Howl_Source").volume, 3);
        float yaw = Player.eulerAngles.y;
        Host.Turn(100f, 0f);
        // A turn of 100 at the saved sensitivity of 0.2 rotates the player by 20 degrees.
        Assert.Equal(yaw + 20f, Player.eulerAngles.y, 1);
        Directory.Delete(Path.GetDirectoryName(prefs), true);
    }

    [Fact]
    public void Ambience_PlaysForestMusicAndWolvesAtSavedVolumes()
    {
        // The saved volumes are written before the map loads, so the ambience must read them when
        // it starts.
        PlayerPrefs.SetFloat("Tamplier.MusicVolume", 0.5f);
        PlayerPrefs.SetFloat("Tamplier.AmbienceVolume", 0.4f);
        LoadMap();
        Named("Spirit_Stalker").SetActive(false);
        Host.Step();
        Assert.Equal(1, SoundsNamed("Forest_Creepy"));
        Assert.Equal(1, SoundsNamed("Curse of the Grail"));
        Assert.True(AmbientSource("Forest_Ambience_Source").isPlaying);
        // 0.34 × 0.4 = 0.136 for the forest and 0.22 × 0.5 = 0.11 for the music.
        Assert.Equal(0.34f * 0.4f, AmbientSource("Forest_Ambience_Source").volume, 3);
        Assert.Equal(0.22f * 0.5f, AmbientSource("Menu_Ambient_Music_Source").volume, 3);

        Assert.Equal(0, SoundsNamed("Wolf"));
        // No wolf sound plays at first; one does within 126 seconds.
        Host.Wait(126f);
        // The howl is scaled by its own and the saved ambience volume once each, not twice.
        Assert.Equal(0.48f * 0.4f, Host.Sounds.First(s => s.Clip.Contains("Wolf")).Volume, 3);
    }

    [Fact]
    public void Grail_ELookingAtItRollsCreditsThenMainMenu()
    {
        LoadMap();
        // From (-6, 0, 8) in the starting facing, the grail is in view and within reach.
        Player.position = new Vector3(-6f, 0f, 8f);
        Host.Step();
        Assert.True(Drew("E - прикоснуться"));

        Host.Press("e");
        Assert.True(Drew("Неужели я свободен?!"));
        Assert.True(Drew("Конец"));
        // The credits turn off the controller, and 7.1 s later the main menu loads.
        Assert.False(Find<TamplierThirdPersonController>().enabled);
        Host.Wait(7.1f);
        Assert.Equal("MainMenu", Scene);
    }

    [Fact]
    public void Grail_RefusesWhenNotLookedAtOrTooFar()
    {
        LoadMap();
        TurnDegrees(180f);
        Player.position = new Vector3(-6f, 0f, 8f);
        Host.Press("e");
        Assert.False(Drew("E - прикоснуться"));

        // After the first turn away, the player moves to z 6.5, too far from the grail, and turns
        // back toward it.
        Player.position = new Vector3(-6f, 0f, 6.5f);
        TurnDegrees(180f);
        Host.Press("e");
        Assert.False(Drew("E - прикоснуться"));
        Assert.False(Drew("Неужели я свободен?!"));
        Host.Wait(7.5f);
        // Without a touch, no credits start, so the map is still loaded after 7.5 s.
        Assert.Equal("MainMap", Scene);
    }
}
