/*
 * Toggles a pause state with Escape that freezes game time and frees the cursor. While paused, it
 * draws a centred panel with master, music, ambience and mouse-sensitivity sliders plus resume and
 * exit buttons. Slider values are loaded from PlayerPrefs in Awake, and whenever a slider moves
 * they are written back and applied again. Applying pushes them to the global listener volume, a
 * controller on the same GameObject and the scene's ambient audio. IsPaused is static, so other
 * code reads it without a reference and it outlives this component, which is why OnDisable resumes
 * the game.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public sealed class TamplierPauseMenu : MonoBehaviour
{
    /// <summary>
    /// These are the PlayerPrefs keys for the four persisted settings. The inspector values serve
    /// as defaults when a key is missing.
    /// </summary>
    private const string MasterVolumeKey = "Tamplier.MasterVolume";
    private const string MusicVolumeKey = "Tamplier.MusicVolume";
    private const string AmbienceVolumeKey = "Tamplier.AmbienceVolume";
    private const string MouseSensitivityKey = "Tamplier.MouseSensitivity";

    [Header("Scene")]
    public string menuSceneName = "MainMenu";

    [Header("Settings")]
    [Range(0f, 1f)] public float masterVolume = 0.85f;
    [Range(0f, 1f)] public float musicVolume = 0.8f;
    [Range(0f, 1f)] public float ambienceVolume = 0.75f;
    [Range(0.01f, 1f)] public float mouseSensitivity = 0.085f;

    [Header("Style")]
    public Color backdropColor = new Color(0f, 0f, 0f, 0.68f);
    public Color panelColor = new Color(0.03f, 0.026f, 0.022f, 0.96f);
    public Color lineColor = new Color(0.65f, 0.52f, 0.32f, 1f);
    public Color textColor = new Color(0.88f, 0.80f, 0.62f, 1f);

    private GUIStyle titleStyle;
    private GUIStyle labelStyle;
    private GUIStyle buttonStyle;
    private TamplierThirdPersonController playerController;
    public static bool IsPaused { get; private set; }

    private void Awake()
    {
        // The controller must be on this same GameObject. Without it, sensitivity is only stored
        // and displayed.
        playerController = GetComponent<TamplierThirdPersonController>();
        masterVolume = PlayerPrefs.GetFloat(MasterVolumeKey, masterVolume);
        musicVolume = PlayerPrefs.GetFloat(MusicVolumeKey, musicVolume);
        ambienceVolume = PlayerPrefs.GetFloat(AmbienceVolumeKey, ambienceVolume);
        mouseSensitivity = PlayerPrefs.GetFloat(MouseSensitivityKey, mouseSensitivity);
        // Loaded values are applied at once, so saved volume takes effect before the menu is ever
        // opened.
        ApplySettings();
    }

    private void Update()
    {
        if (WasPausePressedThisFrame())
        {
            SetPaused(!IsPaused);
        }
    }

    private void OnDisable()
    {
        // Time.timeScale and IsPaused are global, so disabling or destroying the menu while paused
        // would otherwise leave the game frozen.
        if (IsPaused)
        {
            SetPaused(false);
        }
    }

    private void OnGUI()
    {
        if (!IsPaused)
        {
            return;
        }

        EnsureStyles();
        DrawRect(new Rect(0f, 0f, Screen.width, Screen.height), backdropColor);

        float width = Mathf.Min(560f, Screen.width - 48f);
        float height = 470f;
        Rect rect = new Rect((Screen.width - width) * 0.5f, (Screen.height - height) * 0.5f, width, height);
        DrawRect(rect, panelColor);
        DrawRect(new Rect(rect.x, rect.y, rect.width, 2f), lineColor);

        GUI.Label(new Rect(rect.x + 32f, rect.y + 26f, rect.width - 64f, 42f), "Пауза", titleStyle);
        GUI.Label(new Rect(rect.x + 42f, rect.y + 92f, 180f, 30f), "Громкость", labelStyle);
        // Each slider returns this frame's new value, while the percentage label still shows the
        // stored one, for example 0.85 shown as 85%.
        float nextMasterVolume = GUI.HorizontalSlider(new Rect(rect.x + 230f, rect.y + 100f, rect.width - 310f, 24f), masterVolume, 0f, 1f);
        GUI.Label(new Rect(rect.x + rect.width - 70f, rect.y + 90f, 48f, 30f), Mathf.RoundToInt(masterVolume * 100f) + "%", labelStyle);

        GUI.Label(new Rect(rect.x + 42f, rect.y + 142f, 180f, 30f), "Музыка", labelStyle);
        float nextMusicVolume = GUI.HorizontalSlider(new Rect(rect.x + 230f, rect.y + 150f, rect.width - 310f, 24f), musicVolume, 0f, 1f);
        GUI.Label(new Rect(rect.x + rect.width - 70f, rect.y + 140f, 48f, 30f), Mathf.RoundToInt(musicVolume * 100f) + "%", labelStyle);

        GUI.Label(new Rect(rect.x + 42f, rect.y + 192f, 180f, 30f), "Эмбиент", labelStyle);
        float nextAmbienceVolume = GUI.HorizontalSlider(new Rect(rect.x + 230f, rect.y + 200f, rect.width - 310f, 24f), ambienceVolume, 0f, 1f);
        GUI.Label(new Rect(rect.x + rect.width - 70f, rect.y + 190f, 48f, 30f), Mathf.RoundToInt(ambienceVolume * 100f) + "%", labelStyle);

        GUI.Label(new Rect(rect.x + 42f, rect.y + 242f, 180f, 30f), "Чувств.", labelStyle);
        // Sensitivity cannot go below 0.01, and it is shown with three decimals.
        float nextMouseSensitivity = GUI.HorizontalSlider(new Rect(rect.x + 230f, rect.y + 250f, rect.width - 310f, 24f), mouseSensitivity, 0.01f, 1f);
        GUI.Label(new Rect(rect.x + rect.width - 78f, rect.y + 240f, 60f, 30f), mouseSensitivity.ToString("0.000"), labelStyle);

        // If any slider moved, all four values are written and saved, so dragging triggers a save
        // on every GUI event where a value changes.
        if (!Mathf.Approximately(nextMasterVolume, masterVolume) ||
            !Mathf.Approximately(nextMusicVolume, musicVolume) ||
            !Mathf.Approximately(nextAmbienceVolume, ambienceVolume) ||
            !Mathf.Approximately(nextMouseSensitivity, mouseSensitivity))
        {
            masterVolume = nextMasterVolume;
            musicVolume = nextMusicVolume;
            ambienceVolume = nextAmbienceVolume;
            mouseSensitivity = nextMouseSensitivity;
            // Saving first means the new values are already in PlayerPrefs when ApplySettings
            // calls the ambient audio's ApplySavedVolumes.
            SaveSettings();
            ApplySettings();
        }

        if (GUI.Button(new Rect(rect.x + 42f, rect.y + 314f, rect.width - 84f, 42f), "Продолжить", buttonStyle))
        {
            SetPaused(false);
        }

        if (GUI.Button(new Rect(rect.x + 42f, rect.y + 372f, rect.width - 84f, 42f), "Выйти в меню", buttonStyle))
        {
            ExitToMenu();
        }
    }

    public void SetPaused(bool paused)
    {
        IsPaused = paused;
        // Resuming always sets timeScale to 1, not to whatever it was before pausing.
        Time.timeScale = paused ? 0f : 1f;
        // The listener is unpaused in both cases, so sound keeps playing while the game is paused.
        AudioListener.pause = false;

        if (paused)
        {
            // The cursor is freed so the sliders and buttons can be clicked, and it is locked and
            // hidden again on resume.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    private void ExitToMenu()
    {
        // State is reset directly, not through SetPaused, so the cursor stays free for the menu
        // scene. If the scene is not in the build settings, the game resumes in place with the
        // cursor still free.
        IsPaused = false;
        Time.timeScale = 1f;
        AudioListener.pause = false;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        if (CanLoadSceneByName(menuSceneName))
        {
            SceneManager.LoadScene(menuSceneName);
        }
    }

    private void SaveSettings()
    {
        PlayerPrefs.SetFloat(MasterVolumeKey, masterVolume);
        PlayerPrefs.SetFloat(MusicVolumeKey, musicVolume);
        PlayerPrefs.SetFloat(AmbienceVolumeKey, ambienceVolume);
        PlayerPrefs.SetFloat(MouseSensitivityKey, mouseSensitivity);
        PlayerPrefs.Save();
    }

    private void ApplySettings()
    {
        // The clamp keeps a stored master volume inside 0..1. Music and ambience are not set here,
        // and the ambient audio is searched for again on every call.
        AudioListener.volume = Mathf.Clamp01(masterVolume);
        if (playerController != null)
        {
            playerController.mouseSensitivity = mouseSensitivity;
        }

        TamplierAmbientAudio ambientAudio = Object.FindAnyObjectByType<TamplierAmbientAudio>();
        if (ambientAudio != null)
        {
            ambientAudio.ApplySavedVolumes();
        }
    }

    private void EnsureStyles()
    {
        // Built once on the first paused OnGUI call, so textColor is read only at that moment.
        if (titleStyle != null)
        {
            return;
        }

        titleStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 30,
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.MiddleCenter,
            normal = { textColor = textColor }
        };
        labelStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 18,
            alignment = TextAnchor.MiddleLeft,
            normal = { textColor = textColor }
        };
        buttonStyle = new GUIStyle(GUI.skin.button)
        {
            fontSize = 18,
            fontStyle = FontStyle.Bold
        };
    }

    private static void DrawRect(Rect rect, Color color)
    {
        Color previousColor = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(rect, Texture2D.whiteTexture);
        GUI.color = previousColor;
    }

    private static bool WasPausePressedThisFrame()
    {
        // Without a keyboard, pause cannot be toggled by key.
        return Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame;
    }

    private static bool CanLoadSceneByName(string sceneName)
    {
        // Null, empty or whitespace names return false without searching the build list.
        if (string.IsNullOrWhiteSpace(sceneName))
        {
            return false;
        }

        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            string scenePath = SceneUtility.GetScenePathByBuildIndex(i);
            // Matches a build-list path ending in the name plus ".unity" after either separator,
            // ignoring case. For example, "Assets/Scenes/MainMenu.unity" matches "mainmenu", but
            // "Assets/Scenes/OldMainMenu.unity" does not.
            if (scenePath.EndsWith("/" + sceneName + ".unity", System.StringComparison.OrdinalIgnoreCase) ||
                scenePath.EndsWith("\\" + sceneName + ".unity", System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
