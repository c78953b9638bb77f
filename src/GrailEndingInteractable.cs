/*
 * Ends the game when the player touches this object: within interactionRadius, and optionally
 * while the camera faces it, a prompt shows and the E key starts the ending. From then on Update
 * only waits for creditsDuration unscaled seconds, then loads the menu scene if it is in the build
 * settings, otherwise quits if allowed. OnGUI draws a full-screen background, the final line and
 * the credit lines, all sharing one alpha that fades in and out. Nothing resets endingStarted, so
 * the ending runs once per instance.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public sealed class GrailEndingInteractable : MonoBehaviour
{
    [Header("References")]
    public Transform player;
    public Camera playerCamera;
    public TamplierHUD hud;
    public TamplierThirdPersonController playerController;

    [Header("Interaction")]
    [Min(0.25f)]
    public float interactionRadius = 3f;
    public bool requireLookAtObject = true;
    [Range(0.1f, 0.99f)]
    public float lookDotThreshold = 0.72f;
    public string promptText = "E - прикоснуться";

    [Header("Credits")]
    public string finalLine = "Неужели я свободен?!";
    public string[] creditLines = new string[]
    {
        "Проклятие Грааля",
        "Конец"
    };
    [Min(0.5f)]
    public float creditsDuration = 7f;
    [Min(0f)]
    public float fadeDuration = 1.2f;
    /// <summary>
    /// Matched by file name against build-settings scene paths, not loaded blindly.
    /// </summary>
    public string menuSceneName = "MainMenu";
    public bool loadMenuAfterCredits = true;
    public bool quitApplicationAfterCredits;

    [Header("Events")]
    public UnityEvent onEndingStarted;

    [Header("Style")]
    public Color backgroundColor = Color.black;
    public Color titleColor = new Color(0.95f, 0.84f, 0.62f, 1f);
    public Color creditsColor = new Color(0.82f, 0.78f, 0.68f, 1f);

    private bool endingStarted;
    /// <summary>
    /// Unscaled time keeps the credits running even if timeScale changes.
    /// </summary>
    private float endingStartTime;
    private GUIStyle titleStyle;
    private GUIStyle creditsStyle;

    private void Awake()
    {
        ResolveReferences();
    }

    private void Update()
    {
        // Runs every frame so references created or destroyed later are picked up again.
        ResolveReferences();

        if (endingStarted)
        {
            UpdateEnding();
            return;
        }

        if (!CanInteract())
        {
            return;
        }

        if (hud != null)
        {
            hud.ShowPrompt(promptText);
        }

        if (WasInteractPressedThisFrame())
        {
            StartEnding();
        }
    }

    private void OnGUI()
    {
        if (!endingStarted)
        {
            return;
        }

        EnsureStyles();

        // Elapsed time drives the alpha used by the background and both text colours.
        float elapsed = Time.unscaledTime - endingStartTime;
        float alpha = GetFadeAlpha(elapsed);
        Color background = backgroundColor;
        background.a = alpha;
        DrawRect(new Rect(0f, 0f, Screen.width, Screen.height), background);

        Color finalColor = titleColor;
        finalColor.a = alpha;
        titleStyle.normal.textColor = finalColor;

        Color creditsColorWithAlpha = creditsColor;
        creditsColorWithAlpha.a = alpha;
        creditsStyle.normal.textColor = creditsColorWithAlpha;

        // Title at a third of screen height, credits from 112 px below it in 42 px steps; on a
        // 1080 px screen the title sits at 356.4 and the credits at 468.4 and 510.4.
        float y = Screen.height * 0.33f;
        GUI.Label(new Rect(40f, y, Screen.width - 80f, 72f), finalLine, titleStyle);

        float lineY = y + 112f;

        if (creditLines != null)
        {
            for (int index = 0; index < creditLines.Length; index++)
            {
                GUI.Label(new Rect(40f, lineY + index * 42f, Screen.width - 80f, 38f), creditLines[index], creditsStyle);
            }
        }
    }

    private void StartEnding()
    {
        endingStarted = true;
        endingStartTime = Time.unscaledTime;
        // Restores normal time and frees the cursor so the credits and menu are usable.
        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        if (playerController != null)
        {
            // Disabling the controller stops player movement during the credits.
            playerController.enabled = false;
        }

        onEndingStarted?.Invoke();
    }

    private void UpdateEnding()
    {
        // Measured from endingStartTime in unscaled seconds.
        if (Time.unscaledTime - endingStartTime < creditsDuration)
        {
            return;
        }

        FinishGame();
    }

    private void FinishGame()
    {
        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // Loading wins over quitting; quitting happens only when loading is off or the scene is
        // not in the build.
        if (loadMenuAfterCredits && CanLoadSceneByName(menuSceneName))
        {
            SceneManager.LoadScene(menuSceneName);
            return;
        }

        if (quitApplicationAfterCredits)
        {
            Application.Quit();
        }
    }

    private bool CanInteract()
    {
        if (player == null)
        {
            return false;
        }

        if (Vector3.Distance(player.position, transform.position) > interactionRadius)
        {
            return false;
        }

        if (!requireLookAtObject || playerCamera == null)
        {
            return true;
        }

        // The look test compares camera forward with the direction to this object's pivot.
        Vector3 toObject = transform.position - playerCamera.transform.position;

        // A camera sitting on the pivot has no direction to test, so it counts as looking.
        if (toObject.sqrMagnitude <= 0.0001f)
        {
            return true;
        }

        return Vector3.Dot(playerCamera.transform.forward, toObject.normalized) >= lookDotThreshold;
    }

    private void ResolveReferences()
    {
        if (playerController == null)
        {
            playerController = FindAnyObjectByType<TamplierThirdPersonController>();
        }

        if (player == null && playerController != null)
        {
            player = playerController.transform;
        }

        if (playerCamera == null)
        {
            playerCamera = Camera.main;
        }

        if (hud == null)
        {
            hud = TamplierHUD.Instance;
        }
    }

    private float GetFadeAlpha(float elapsed)
    {
        if (fadeDuration <= 0f)
        {
            return 1f;
        }

        // With fade 1.2 and duration 7, alpha is 0.5 at 0.6 s, 1 from 1.2 s to 5.8 s, 0.5 at 6.4 s
        // and 0 at 7 s; if the fade exceeds half the duration, alpha never reaches 1.
        float fadeIn = Mathf.Clamp01(elapsed / fadeDuration);
        float fadeOut = Mathf.Clamp01((creditsDuration - elapsed) / fadeDuration);
        return Mathf.Min(fadeIn, fadeOut);
    }

    private void EnsureStyles()
    {
        // Built lazily inside OnGUI, because GUI.skin is only usable during GUI calls.
        if (titleStyle != null)
        {
            return;
        }

        titleStyle = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.MiddleCenter,
            fontSize = 42,
            fontStyle = FontStyle.Bold,
            wordWrap = true
        };

        creditsStyle = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.MiddleCenter,
            fontSize = 24,
            fontStyle = FontStyle.Normal,
            wordWrap = true
        };
    }

    private static void DrawRect(Rect rect, Color color)
    {
        // Tints the built-in white texture with the colour, then restores the previous GUI colour
        // for later draws.
        Color previous = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(rect, Texture2D.whiteTexture);
        GUI.color = previous;
    }

    private static bool WasInteractPressedThisFrame()
    {
        // Keyboard.current is null when no keyboard is present, so no press is reported.
        return Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame;
    }

    private static bool CanLoadSceneByName(string sceneName)
    {
        if (string.IsNullOrWhiteSpace(sceneName))
        {
            return false;
        }

        for (int index = 0; index < SceneManager.sceneCountInBuildSettings; index++)
        {
            string path = SceneUtility.GetScenePathByBuildIndex(index);

            // The leading separator stops MainMenu from matching OtherMainMenu.unity; both
            // separators are accepted and case is ignored.
            if (path.EndsWith("/" + sceneName + ".unity", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith("\\" + sceneName + ".unity", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.95f, 0.78f, 0.32f, 0.55f);
        Gizmos.DrawWireSphere(transform.position, interactionRadius);
    }
}
