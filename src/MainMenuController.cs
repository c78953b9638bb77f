/*
 * Runs a main menu: it wires buttons to start the game scene, open and close a settings panel, and
 * quit, and it keeps resolution, fullscreen, master volume and mouse sensitivity in PlayerPrefs.
 * Awake runs a fixed sequence: reset global input state, ensure an EventSystem, optionally build
 * the whole UI in code, hook listeners, then fill the resolution list, configure music, load saved
 * settings and hide the panel. LoadSettings pushes saved values into widgets under the
 * suppressSettingCallbacks flag, then reapplies them once through the public setters. The static
 * CreateRuntime helpers build styled controls under VerticalLayoutGroups, sizing each through a
 * LayoutElement.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// A second copy on the same object would register every listener twice and duplicate the
/// runtime-built UI.
/// </summary>
[DisallowMultipleComponent]
public sealed class MainMenuController : MonoBehaviour
{
    /// <summary>
    /// Must match a scene name in the build settings, or Play fails to load it.
    /// </summary>
    [Header("Scenes")]
    public string gameSceneName = "MainMap";

    [Header("Buttons")]
    public Button playButton;
    public Button settingsButton;
    public Button closeSettingsButton;
    public Button quitButton;

    /// <summary>
    /// These references are filled either in the Inspector or by BuildRuntimeMenu, which overwrites
    /// them with the controls it creates.
    /// </summary>
    [Header("Settings")]
    public GameObject settingsPanel;
    public Dropdown resolutionDropdown;
    public Slider masterVolumeSlider;
    public Text masterVolumeValue;
    public Slider mouseSensitivitySlider;
    public Text mouseSensitivityValue;
    public Toggle fullscreenToggle;

    [Header("Audio")]
    public AudioSource menuMusicSource;
    public bool playMusicOnAwake = true;

    [Header("Visuals")]
    public bool applyThemeFontOnAwake;
    public string backgroundResourcePath = "Menu/Menu";
    public string musicResourcePath = "Menu/Curse of the Grail";

    [Header("Runtime Build")]
    public bool rebuildMenuOnAwake;

    /// <summary>
    /// PlayerPrefs keys; values written here persist across sessions and are read back in
    /// LoadSettings and ConfigureMusic.
    /// </summary>
    private const string MasterVolumeKey = "Tamplier.MasterVolume";
    private const string MouseSensitivityKey = "Tamplier.MouseSensitivity";
    private const string ResolutionWidthKey = "Tamplier.ResolutionWidth";
    private const string ResolutionHeightKey = "Tamplier.ResolutionHeight";
    private const string FullscreenKey = "Tamplier.Fullscreen";

    /// <summary>
    /// Parallel to the dropdown's option list: index i here is option i in the dropdown, which
    /// SetResolutionByIndex relies on.
    /// </summary>
    private readonly System.Collections.Generic.List<Resolution> availableResolutions = new System.Collections.Generic.List<Resolution>();
    /// <summary>
    /// True only inside LoadSettings' widget-filling phase, so SetResolutionByIndex and
    /// SetFullscreen don't apply or save while saved values are being restored.
    /// </summary>
    private bool suppressSettingCallbacks;

    private void Awake()
    {
        // Runs first so time, audio pause and the cursor are usable before any UI is built.
        PrepareMenuInputState();
        EnsureEventSystem();

        // The menu is built in code only when requested and no button or panel reference was
        // assigned, so a hand-made layout is never replaced.
        if (rebuildMenuOnAwake && !HasAssignedMenu())
        {
            BuildRuntimeMenu();
        }

        // Listeners are added after the optional build, because BuildRuntimeMenu is what fills
        // these fields; null-conditional calls skip any control left unassigned.
        playButton?.onClick.AddListener(Play);
        settingsButton?.onClick.AddListener(OpenSettings);
        closeSettingsButton?.onClick.AddListener(CloseSettings);
        quitButton?.onClick.AddListener(Quit);
        resolutionDropdown?.onValueChanged.AddListener(SetResolutionByIndex);
        masterVolumeSlider?.onValueChanged.AddListener(SetMasterVolume);
        mouseSensitivitySlider?.onValueChanged.AddListener(SetMouseSensitivity);
        fullscreenToggle?.onValueChanged.AddListener(SetFullscreen);

        if (applyThemeFontOnAwake)
        {
            ApplyThemeFont();
        }

        ConfigureButtonFeedback();
        // The dropdown must be populated before LoadSettings, which selects an index into
        // availableResolutions.
        SetupResolutionDropdown();
        ConfigureMusic();
        LoadSettings();
        // Ensures the settings panel starts hidden whatever its saved active state.
        CloseSettings();
    }

    public void Play()
    {
        // Resets the global time scale, which persists across scene loads, so the game scene
        // doesn't start paused.
        Time.timeScale = 1f;
        SceneManager.LoadScene(gameSceneName);
    }

    public void OpenSettings()
    {
        if (settingsPanel != null)
        {
            settingsPanel.SetActive(true);
        }
    }

    public void CloseSettings()
    {
        if (settingsPanel != null)
        {
            settingsPanel.SetActive(false);
        }
    }

    public void Quit()
    {
        Application.Quit();
    }

    private bool HasAssignedMenu()
    {
        // Any single assigned reference counts as a hand-built menu.
        return playButton != null || settingsButton != null || closeSettingsButton != null || quitButton != null || settingsPanel != null;
    }

    private void ConfigureButtonFeedback()
    {
        EnsureButtonFeedback(playButton);
        EnsureButtonFeedback(settingsButton);
        EnsureButtonFeedback(closeSettingsButton);
        EnsureButtonFeedback(quitButton);
    }

    /// <summary>
    /// Reuses an existing MenuButtonFeedback or adds one, then calls ResolveDefaults either way, so
    /// runtime-built buttons, which already carry one, are handled too.
    /// </summary>
    private static void EnsureButtonFeedback(Button button)
    {
        if (button == null)
        {
            return;
        }

        MenuButtonFeedback feedback = button.GetComponent<MenuButtonFeedback>();
        if (feedback == null)
        {
            feedback = button.gameObject.AddComponent<MenuButtonFeedback>();
        }

        feedback.ResolveDefaults();
    }

    public void SetResolutionByIndex(int index)
    {
        // Out-of-range indices are ignored, for example -1, or any index when the list is empty
        // because there is no dropdown.
        if (suppressSettingCallbacks || index < 0 || index >= availableResolutions.Count)
        {
            return;
        }

        Resolution resolution = availableResolutions[index];
        // The resolution is applied in the mode the toggle shows; with no toggle the current
        // screen mode is kept.
        bool fullscreen = fullscreenToggle != null ? fullscreenToggle.isOn : Screen.fullScreen;
        Screen.SetResolution(resolution.width, resolution.height, fullscreen);
        PlayerPrefs.SetInt(ResolutionWidthKey, resolution.width);
        PlayerPrefs.SetInt(ResolutionHeightKey, resolution.height);
    }

    public void SetMasterVolume(float value)
    {
        // Example: 0.856 is stored as 0.856 and shown as "86%"; 1.4 is clamped to 1 and shown as
        // "100%".
        float clamped = Mathf.Clamp01(value);
        // AudioListener.volume scales all game audio globally; the music source volume is set as
        // well.
        AudioListener.volume = clamped;

        if (menuMusicSource != null)
        {
            menuMusicSource.volume = clamped;
        }

        if (masterVolumeValue != null)
        {
            masterVolumeValue.text = Mathf.RoundToInt(clamped * 100f) + "%";
        }

        PlayerPrefs.SetFloat(MasterVolumeKey, clamped);
    }

    public void SetMouseSensitivity(float value)
    {
        // Example: 0.005 becomes 0.01 and is shown as "0.010"; 0.085 is shown as "0.085".
        float clamped = Mathf.Clamp(value, 0.01f, 1f);
        if (mouseSensitivityValue != null)
        {
            mouseSensitivityValue.text = clamped.ToString("0.000");
        }

        PlayerPrefs.SetFloat(MouseSensitivityKey, clamped);
    }

    public void SetFullscreen(bool enabled)
    {
        if (suppressSettingCallbacks)
        {
            return;
        }

        Screen.fullScreen = enabled;
        PlayerPrefs.SetInt(FullscreenKey, enabled ? 1 : 0);

        if (resolutionDropdown != null)
        {
            // Reapplies the selected resolution so the new mode and size are set together; the
            // toggle's isOn already holds the new value when this listener fires.
            SetResolutionByIndex(resolutionDropdown.value);
        }
    }

    private void ConfigureMusic()
    {
        if (menuMusicSource == null)
        {
            return;
        }

        // Volume starts from the saved master volume, defaulting to 0.85 when nothing was saved.
        menuMusicSource.loop = true;
        menuMusicSource.playOnAwake = playMusicOnAwake;
        menuMusicSource.volume = PlayerPrefs.GetFloat(MasterVolumeKey, 0.85f);

        if (playMusicOnAwake && !menuMusicSource.isPlaying)
        {
            menuMusicSource.Play();
        }
    }

    private void SetupResolutionDropdown()
    {
        if (resolutionDropdown == null)
        {
            return;
        }

        // Both lists are cleared so repeated calls don't accumulate options and the two stay
        // index-aligned.
        availableResolutions.Clear();
        resolutionDropdown.ClearOptions();

        // Screen.resolutions may list one size several times at different refresh rates, so the
        // loop keeps only the first entry of each width and height.
        Resolution[] resolutions = Screen.resolutions;
        System.Collections.Generic.List<string> options = new System.Collections.Generic.List<string>();

        for (int i = 0; i < resolutions.Length; i++)
        {
            Resolution resolution = resolutions[i];
            bool exists = false;

            for (int j = 0; j < availableResolutions.Count; j++)
            {
                Resolution current = availableResolutions[j];
                if (current.width == resolution.width && current.height == resolution.height)
                {
                    exists = true;
                    break;
                }
            }

            if (!exists)
            {
                availableResolutions.Add(resolution);
                options.Add(resolution.width + " x " + resolution.height);
            }
        }

        // With an empty list the current desktop resolution becomes the only option, so the
        // dropdown always has at least one entry.
        if (availableResolutions.Count == 0)
        {
            Resolution current = Screen.currentResolution;
            availableResolutions.Add(current);
            options.Add(current.width + " x " + current.height);
        }

        resolutionDropdown.AddOptions(options);
    }

    private void LoadSettings()
    {
        // SetValueWithoutNotify already avoids UnityEvents; the flag additionally blocks any
        // setter call while widgets hold partially restored values.
        suppressSettingCallbacks = true;

        float volume = PlayerPrefs.GetFloat(MasterVolumeKey, 0.85f);
        float sensitivity = PlayerPrefs.GetFloat(MouseSensitivityKey, 0.085f);
        // Without saved values, fullscreen, width and height fall back to the current screen
        // state, so a first launch keeps what it has.
        bool fullscreen = PlayerPrefs.GetInt(FullscreenKey, Screen.fullScreen ? 1 : 0) == 1;
        int savedWidth = PlayerPrefs.GetInt(ResolutionWidthKey, Screen.currentResolution.width);
        int savedHeight = PlayerPrefs.GetInt(ResolutionHeightKey, Screen.currentResolution.height);

        // Picks the exact saved size or the nearest one in the list, since the saved size may not
        // exist on this display.
        int resolutionIndex = FindResolutionIndex(savedWidth, savedHeight);
        if (resolutionDropdown != null)
        {
            resolutionDropdown.SetValueWithoutNotify(resolutionIndex);
            // Needed because setting the value without notify does not update the dropdown's
            // caption.
            resolutionDropdown.RefreshShownValue();
        }

        if (masterVolumeSlider != null)
        {
            masterVolumeSlider.SetValueWithoutNotify(volume);
        }

        if (mouseSensitivitySlider != null)
        {
            mouseSensitivitySlider.SetValueWithoutNotify(sensitivity);
        }

        if (fullscreenToggle != null)
        {
            fullscreenToggle.SetIsOnWithoutNotify(fullscreen);
        }

        // Cleared before the setters below, or SetResolutionByIndex would return early and the
        // resolution would not be applied.
        suppressSettingCallbacks = false;

        // The setters apply the values to the audio listener, music source, labels and screen and
        // write them back to PlayerPrefs.
        SetMasterVolume(volume);
        SetMouseSensitivity(sensitivity);
        if (resolutionDropdown != null)
        {
            // The toggle was already set to the saved fullscreen value, so this applies saved size
            // and mode in one call.
            SetResolutionByIndex(resolutionDropdown.value);
        }
    }

    private int FindResolutionIndex(int width, int height)
    {
        for (int i = 0; i < availableResolutions.Count; i++)
        {
            Resolution resolution = availableResolutions[i];
            if (resolution.width == width && resolution.height == height)
            {
                return i;
            }
        }

        // No exact match: the entry with the smallest sum of width and height differences wins; on
        // a tie the earlier entry stays because the comparison is strict. Example: saving 1600x900
        // against 1280x720 and 1920x1080 gives 500 for both, so index 0 is returned. An empty list
        // returns 0.
        int closestIndex = 0;
        int closestScore = int.MaxValue;
        for (int i = 0; i < availableResolutions.Count; i++)
        {
            Resolution resolution = availableResolutions[i];
            int score = Mathf.Abs(resolution.width - width) + Mathf.Abs(resolution.height - height);
            if (score < closestScore)
            {
                closestIndex = i;
                closestScore = score;
            }
        }

        return closestIndex;
    }

    private void BuildRuntimeMenu()
    {
        // The font is resolved once and passed to every text created below.
        Font font = ResolveThemeFont();
        Canvas canvas = FindAnyObjectByType<Canvas>();
        if (canvas == null)
        {
            GameObject canvasObject = new GameObject("Canvas", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            canvas = canvasObject.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        }

        CanvasScaler scaler = canvas.GetComponent<CanvasScaler>();
        if (scaler == null)
        {
            scaler = canvas.gameObject.AddComponent<CanvasScaler>();
        }

        // Scales the UI against 1920x1080, blending width and height equally, so layout
        // proportions hold at other sizes.
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 0.5f;

        // Without a GraphicRaycaster the canvas receives no pointer events and buttons can't be
        // clicked.
        if (canvas.GetComponent<GraphicRaycaster>() == null)
        {
            canvas.gameObject.AddComponent<GraphicRaycaster>();
        }

        // Destroy is deferred to the end of the frame, so old children coexist with the new ones
        // until then.
        ClearCanvas(canvas.transform);
        EnsureEventSystem();
        EnsureCameraAndMusic();

        RawImage background = CreateRuntimeRawImage("Menu_Background", canvas.transform);
        background.texture = Resources.Load<Texture2D>(backgroundResourcePath);
        background.color = Color.white;
        // The background and the dark overlay don't block raycasts, so clicks reach the buttons
        // above them.
        background.raycastTarget = false;
        Stretch(background.rectTransform);

        Image readabilityOverlay = CreateRuntimeImage("Bottom_Readability_Overlay", canvas.transform, new Color(0f, 0f, 0f, 0.22f));
        readabilityOverlay.raycastTarget = false;
        Stretch(readabilityOverlay.rectTransform);

        RectTransform buttonColumn = CreateRuntimePanel("Button_Stack", canvas.transform, new Color(0f, 0f, 0f, 0f));
        // Anchor fractions of the screen: the button stack spans 14.5% to 38.5% of the width and
        // 20.5% to 52.5% of the height.
        Anchor(buttonColumn, new Vector2(0.145f, 0.205f), new Vector2(0.385f, 0.525f));

        VerticalLayoutGroup buttonLayout = buttonColumn.gameObject.AddComponent<VerticalLayoutGroup>();
        buttonLayout.spacing = 22f;
        buttonLayout.childControlWidth = true;
        // The layout stretches children to the column width but leaves heights to each child's
        // LayoutElement.
        buttonLayout.childControlHeight = false;
        buttonLayout.childForceExpandWidth = true;
        buttonLayout.childForceExpandHeight = false;

        // Buttons are created in this order, and the layout group stacks them top to bottom in
        // that order.
        playButton = CreateRuntimeButton("Play_Button", buttonColumn, "Играть", font);
        settingsButton = CreateRuntimeButton("Settings_Button", buttonColumn, "Настройки", font);
        quitButton = CreateRuntimeButton("Quit_Button", buttonColumn, "Выйти", font);

        RectTransform panel = CreateRuntimePanel("Settings_Panel", canvas.transform, new Color(0.02f, 0.018f, 0.016f, 0.92f));
        Anchor(panel, new Vector2(0.595f, 0.175f), new Vector2(0.915f, 0.82f));

        Outline panelOutline = panel.gameObject.AddComponent<Outline>();
        panelOutline.effectColor = new Color(0.62f, 0.45f, 0.24f, 0.85f);
        panelOutline.effectDistance = new Vector2(2f, -2f);

        VerticalLayoutGroup panelLayout = panel.gameObject.AddComponent<VerticalLayoutGroup>();
        panelLayout.padding = new RectOffset(38, 38, 34, 34);
        panelLayout.spacing = 16f;
        panelLayout.childControlWidth = true;
        panelLayout.childControlHeight = false;
        panelLayout.childForceExpandWidth = true;
        panelLayout.childForceExpandHeight = false;

        CreateRuntimeText("Settings_Title", panel, "Настройки", 42, TextAnchor.MiddleCenter, new Color(0.86f, 0.72f, 0.47f, 1f), font, FontStyle.Bold);
        CreateRuntimeText("Resolution_Label", panel, "Разрешение", 24, TextAnchor.MiddleLeft, new Color(0.86f, 0.82f, 0.68f, 1f), font, FontStyle.Bold);
        // The controls below are stored into the same fields that Awake then hooks up and
        // LoadSettings fills.
        resolutionDropdown = CreateRuntimeDropdown("Resolution_Dropdown", panel, font);
        CreateRuntimeValueLabelRow(panel, "Громкость", out masterVolumeValue, font);
        masterVolumeSlider = CreateRuntimeSlider("Volume_Slider", panel, 0f, 1f, 0.85f);
        CreateRuntimeValueLabelRow(panel, "Чувствительность", out mouseSensitivityValue, font);
        // These arguments set the slider's initial range and value; LoadSettings later overwrites
        // the value.
        mouseSensitivitySlider = CreateRuntimeSlider("Mouse_Sensitivity_Slider", panel, 0.03f, 0.2f, 0.085f);
        fullscreenToggle = CreateRuntimeToggle("Fullscreen_Toggle", panel, "Полный экран", font);
        AddRuntimeSpace(panel, 18f);
        closeSettingsButton = CreateRuntimeButton("Close_Settings_Button", panel, "Назад", font);

        settingsPanel = panel.gameObject;
        // Hidden here as well as by CloseSettings in Awake.
        settingsPanel.SetActive(false);
    }

    private void EnsureCameraAndMusic()
    {
        // Camera.main finds an active camera tagged MainCamera; a new one is created only if none
        // exists, with a black background behind the UI.
        Camera cam = Camera.main;
        if (cam == null)
        {
            GameObject cameraObject = new GameObject("Main Camera");
            cameraObject.tag = "MainCamera";
            cam = cameraObject.AddComponent<Camera>();
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = Color.black;
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);
        }

        // An AudioListener is needed for audio sources to be heard.
        if (cam.GetComponent<AudioListener>() == null)
        {
            cam.gameObject.AddComponent<AudioListener>();
        }

        if (menuMusicSource == null)
        {
            GameObject musicObject = new GameObject("Menu_Music");
            menuMusicSource = musicObject.AddComponent<AudioSource>();
        }

        // The clip is loaded from Resources; the music starts later in ConfigureMusic.
        menuMusicSource.clip = Resources.Load<AudioClip>(musicResourcePath);
        menuMusicSource.loop = true;
        menuMusicSource.playOnAwake = playMusicOnAwake;
    }

    /// <summary>
    /// Without an EventSystem no UI input is processed; the added module takes UI input through the
    /// Input System package.
    /// </summary>
    private static void EnsureEventSystem()
    {
        if (FindAnyObjectByType<EventSystem>() != null)
        {
            return;
        }

        GameObject eventSystemObject = new GameObject("EventSystem");
        eventSystemObject.AddComponent<EventSystem>();
        eventSystemObject.AddComponent<InputSystemUIInputModule>();
    }

    private static void PrepareMenuInputState()
    {
        // Time scale, audio pause and cursor state are global and persist across scene loads, so
        // they are reset for the menu here.
        Time.timeScale = 1f;
        AudioListener.pause = false;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        EventSystem eventSystem = FindAnyObjectByType<EventSystem>();
        if (eventSystem != null)
        {
            // Clears any selection so no button starts in the selected color.
            eventSystem.SetSelectedGameObject(null);
        }
    }

    private static void ClearCanvas(Transform canvasTransform)
    {
        // Iterating from the last child keeps every index valid during the loop.
        for (int i = canvasTransform.childCount - 1; i >= 0; i--)
        {
            Destroy(canvasTransform.GetChild(i).gameObject);
        }
    }

    private static RawImage CreateRuntimeRawImage(string name, Transform parent)
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform), typeof(RawImage));
        gameObject.transform.SetParent(parent, false);
        return gameObject.GetComponent<RawImage>();
    }

    private static Image CreateRuntimeImage(string name, Transform parent, Color color)
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform), typeof(Image));
        gameObject.transform.SetParent(parent, false);
        Image image = gameObject.GetComponent<Image>();
        image.color = color;
        return image;
    }

    private static RectTransform CreateRuntimePanel(string name, Transform parent, Color color)
    {
        Image image = CreateRuntimeImage(name, parent, color);
        // Fully transparent panels, such as the button stack and value rows, are not raycast
        // targets, while the visible settings panel blocks clicks behind it.
        image.raycastTarget = color.a > 0f;
        return image.rectTransform;
    }

    private static Text CreateRuntimeText(string name, Transform parent, string text, int fontSize, TextAnchor alignment, Color color, Font font, FontStyle style = FontStyle.Normal)
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform), typeof(Text));
        gameObject.transform.SetParent(parent, false);
        Text component = gameObject.GetComponent<Text>();
        component.text = text;
        component.font = font;
        component.fontSize = fontSize;
        component.fontStyle = style;
        component.alignment = alignment;
        component.color = color;
        component.horizontalOverflow = HorizontalWrapMode.Wrap;
        component.verticalOverflow = VerticalWrapMode.Truncate;
        // A width of -1 leaves preferred width unset; height is at least 36, for example font size
        // 24 gives 40 and 42 gives 58.
        AddRuntimeLayout(gameObject, -1f, Mathf.Max(36f, fontSize + 16f));
        return component;
    }

    private static Button CreateRuntimeButton(string name, Transform parent, string label, Font font)
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
        gameObject.transform.SetParent(parent, false);

        Image image = gameObject.GetComponent<Image>();
        image.color = new Color(0.04f, 0.033f, 0.026f, 0.22f);

        Button button = gameObject.GetComponent<Button>();
        ColorBlock colors = button.colors;
        colors.normalColor = new Color(0.04f, 0.033f, 0.026f, 0.16f);
        colors.highlightedColor = new Color(0.42f, 0.31f, 0.16f, 0.45f);
        colors.pressedColor = new Color(0.72f, 0.53f, 0.25f, 0.62f);
        // Keyboard or controller selection looks the same as pointer hover.
        colors.selectedColor = colors.highlightedColor;
        colors.colorMultiplier = 1f;
        button.colors = colors;

        Text text = CreateRuntimeText("Text", gameObject.transform, label, 31, TextAnchor.MiddleCenter, new Color(0.86f, 0.74f, 0.55f, 1f), font, FontStyle.Bold);
        Stretch(text.rectTransform);

        // EnsureButtonFeedback later finds this component rather than adding another, and calls
        // ResolveDefaults on it.
        MenuButtonFeedback feedback = gameObject.AddComponent<MenuButtonFeedback>();
        feedback.targetText = text;

        AddRuntimeLayout(gameObject, -1f, 73f);
        return button;
    }

    private static Dropdown CreateRuntimeDropdown(string name, Transform parent, Font font)
    {
        // Empty DefaultControls.Resources means the control is built without sprites, so it relies
        // on the colors set here.
        GameObject gameObject = DefaultControls.CreateDropdown(new DefaultControls.Resources());
        gameObject.name = name;
        gameObject.transform.SetParent(parent, false);

        Image background = gameObject.GetComponent<Image>();
        background.color = new Color(0.08f, 0.065f, 0.052f, 0.96f);

        // Inactive children are included so the hidden option template's texts are styled too.
        Text[] texts = gameObject.GetComponentsInChildren<Text>(true);
        for (int i = 0; i < texts.Length; i++)
        {
            texts[i].font = font;
            texts[i].fontSize = 20;
            texts[i].color = new Color(0.9f, 0.83f, 0.66f, 1f);
        }

        AddRuntimeLayout(gameObject, -1f, 46f);
        return gameObject.GetComponent<Dropdown>();
    }

    private static Slider CreateRuntimeSlider(string name, Transform parent, float min, float max, float value)
    {
        GameObject gameObject = DefaultControls.CreateSlider(new DefaultControls.Resources());
        gameObject.name = name;
        gameObject.transform.SetParent(parent, false);

        Slider slider = gameObject.GetComponent<Slider>();
        slider.minValue = min;
        slider.maxValue = max;
        slider.value = value;

        Image[] images = gameObject.GetComponentsInChildren<Image>(true);
        for (int i = 0; i < images.Length; i++)
        {
            // Children are matched by name, case-insensitively: names containing "fill" get the
            // accent color and names containing "background" the dark one; others, such as the
            // handle, keep their default color.
            string imageName = images[i].name.ToLowerInvariant();
            if (imageName.Contains("fill"))
            {
                images[i].color = new Color(0.72f, 0.52f, 0.25f, 1f);
            }
            else if (imageName.Contains("background"))
            {
                images[i].color = new Color(0.08f, 0.065f, 0.052f, 0.96f);
            }
        }

        AddRuntimeLayout(gameObject, -1f, 36f);
        return slider;
    }

    private static Toggle CreateRuntimeToggle(string name, Transform parent, string label, Font font)
    {
        GameObject gameObject = DefaultControls.CreateToggle(new DefaultControls.Resources());
        gameObject.name = name;
        gameObject.transform.SetParent(parent, false);

        // The first Text child is the toggle's label; if none is found only the layout is set.
        Text text = gameObject.GetComponentInChildren<Text>();
        if (text != null)
        {
            text.text = label;
            text.font = font;
            text.fontSize = 22;
            text.color = new Color(0.88f, 0.82f, 0.68f, 1f);
        }

        AddRuntimeLayout(gameObject, -1f, 42f);
        return gameObject.GetComponent<Toggle>();
    }

    private static void CreateRuntimeValueLabelRow(Transform parent, string label, out Text valueText, Font font)
    {
        // The row is transparent and therefore not a raycast target.
        RectTransform row = CreateRuntimePanel(label + "_Row", parent, new Color(0f, 0f, 0f, 0f));
        HorizontalLayoutGroup layout = row.gameObject.AddComponent<HorizontalLayoutGroup>();
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = false;
        layout.childForceExpandHeight = false;

        Text labelText = CreateRuntimeText(label + "_Label", row, label, 24, TextAnchor.MiddleLeft, new Color(0.86f, 0.82f, 0.68f, 1f), font, FontStyle.Bold);
        // These calls override the heights CreateRuntimeText already set, for example 40 becomes
        // 34 for the label, and add fixed widths of 310 and 120.
        AddRuntimeLayout(labelText.gameObject, 310f, 34f);
        valueText = CreateRuntimeText(label + "_Value", row, string.Empty, 22, TextAnchor.MiddleRight, new Color(0.75f, 0.56f, 0.28f, 1f), font, FontStyle.Bold);
        AddRuntimeLayout(valueText.gameObject, 120f, 34f);
        AddRuntimeLayout(row.gameObject, -1f, 38f);
    }

    private static void AddRuntimeSpace(Transform parent, float height)
    {
        GameObject gameObject = new GameObject("Settings_Spacer", typeof(RectTransform), typeof(LayoutElement));
        gameObject.transform.SetParent(parent, false);
        LayoutElement layout = gameObject.GetComponent<LayoutElement>();
        layout.preferredHeight = height;
    }

    private static void AddRuntimeLayout(GameObject target, float preferredWidth, float preferredHeight)
    {
        // An existing LayoutElement is reused, so later calls refine an earlier one instead of
        // adding a second.
        LayoutElement layout = target.GetComponent<LayoutElement>();
        if (layout == null)
        {
            layout = target.AddComponent<LayoutElement>();
        }

        // Non-positive values leave the current preference unchanged, which is why -1 means "don't
        // set".
        if (preferredWidth > 0f)
        {
            layout.preferredWidth = preferredWidth;
        }

        if (preferredHeight > 0f)
        {
            layout.preferredHeight = preferredHeight;
        }
    }

    private static void Stretch(RectTransform rectTransform)
    {
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        // Zero offsets make the rect fill its anchors exactly, so its size follows the parent's
        // size.
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
    }

    private static void Anchor(RectTransform rectTransform, Vector2 anchorMin, Vector2 anchorMax)
    {
        rectTransform.anchorMin = anchorMin;
        rectTransform.anchorMax = anchorMax;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
    }

    private static Font ResolveThemeFont()
    {
        // Creates a dynamic font from the first installed OS font in the list at size 18, falling
        // back to the built-in runtime font.
        Font dynamicFont = Font.CreateDynamicFontFromOSFont(new[] { "Palatino Linotype", "Georgia", "Cambria", "Times New Roman" }, 18);
        return dynamicFont != null ? dynamicFont : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
    }

    private void ApplyThemeFont()
    {
        Font themeFont = ResolveThemeFont();
        if (themeFont == null)
        {
            return;
        }

        // Inactive objects are included, so texts in the hidden settings panel also get the font;
        // every Text in loaded scenes is affected, not only this menu's.
        Text[] texts = FindObjectsByType<Text>(FindObjectsInactive.Include);
        for (int i = 0; i < texts.Length; i++)
        {
            texts[i].font = themeFont;
        }
    }

}
