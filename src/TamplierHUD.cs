/*
 * Draws an immediate-mode overlay with health, curse and beam-charge bars and a short-lived
 * interaction prompt. It also runs one modal text panel, which is either a demon offer, a plain
 * message or a scrollable parchment. Other code opens the panel through the static Instance with
 * ShowDemonOffer, ShowMessage or ShowScroll. Each of these sets the shared mode flags and text,
 * which Update reads for keyboard input and OnGUI reads to pick the panel to draw. Keyboard keys
 * and on-screen buttons lead to the same AcceptCurrentDeal and CloseDialogue, and CloseDialogue
 * resets the mode flags so the next Show call starts from a known state.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[DisallowMultipleComponent]
public sealed class TamplierHUD : MonoBehaviour
{
    [Header("Style")]
    public Color healthFillColor = new Color(0.62f, 0.04f, 0.04f, 1f);
    public Color curseFillColor = new Color(0.46f, 0.02f, 0.14f, 1f);
    public Color maxHealthLossColor = new Color(0.16f, 0.16f, 0.16f, 1f);
    public Color panelColor = new Color(0.03f, 0.025f, 0.022f, 0.9f);
    public Color lineColor = new Color(0.65f, 0.56f, 0.42f, 1f);
    public Color scrollPaperColor = new Color(0.78f, 0.66f, 0.43f, 0.96f);
    public Color scrollEdgeColor = new Color(0.33f, 0.19f, 0.09f, 0.84f);
    public Color scrollInkColor = new Color(0.13f, 0.08f, 0.035f, 1f);

    [Header("References")]
    public PlayerHealth playerHealth;
    public PlayerCurse playerCurse;
    public PlayerLootInventory playerLootInventory;
    [Header("Scroll Presentation")]
    public Texture2D scrollBackgroundTexture;

    private const float PromptDuration = 0.08f;

    private GUIStyle titleStyle;
    private GUIStyle bodyStyle;
    private GUIStyle promptStyle;
    private GUIStyle buttonStyle;
    private GUIStyle scrollTitleStyle;
    private GUIStyle scrollBodyStyle;
    private string prompt;
    private float promptUntilTime;
    private bool isDialogueOpen;
    private bool showingDealResult;
    private bool useScrollPresentation;
    private string dialogueTitle;
    private string dialogueBody;
    private Vector2 scrollMessagePosition;
    private DemonDialogue activeDemon;
    private PlayerHealth activePlayerHealth;

    public static TamplierHUD Instance { get; private set; }
    public bool IsDialogueOpen => isDialogueOpen;

    private void Awake()
    {
        // Only the first instance keeps the Instance slot. A later one removes this component, not
        // its GameObject, and skips the lookups below.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }

        Instance = this;
        // Inspector references take priority, and the scene search runs only for empty fields. If
        // it finds nothing here, the Draw methods retry the search each frame.
        if (playerHealth == null) playerHealth = FindAnyObjectByType<PlayerHealth>();
        if (playerCurse == null) playerCurse = FindAnyObjectByType<PlayerCurse>();
        if (playerLootInventory == null) playerLootInventory = FindAnyObjectByType<PlayerLootInventory>();
    }

    private void Update()
    {
        if (!isDialogueOpen)
        {
            return;
        }

        // Escape is checked first, so it closes any open panel even if Enter was pressed in the
        // same frame.
        if (WasCancelPressedThisFrame())
        {
            CloseDialogue();
            return;
        }

        // Parchment panels have nothing to accept, so Enter just closes them.
        if (useScrollPresentation)
        {
            if (WasAcceptPressedThisFrame())
            {
                CloseDialogue();
            }

            return;
        }

        // In offer mode Enter takes the deal. Once the result is shown, Enter does nothing and
        // only Escape or the button closes the panel.
        if (!showingDealResult && WasAcceptPressedThisFrame())
        {
            AcceptCurrentDeal();
        }
    }

    private void OnGUI()
    {
        // Styles must exist before any Draw call, because every label below passes one of them and
        // GUI.skin can only be read from inside OnGUI.
        EnsureStyles();
        DrawHealth();
        DrawCurse();
        DrawLoot();
        DrawPrompt();

        // The scroll check comes first because a scroll panel also has isDialogueOpen set, and
        // only one panel kind is drawn per GUI event.
        if (isDialogueOpen && useScrollPresentation)
        {
            DrawScrollMessage();
        }
        else if (isDialogueOpen)
        {
            DrawDialogue();
        }
    }

    public void ShowPrompt(string text)
    {
        prompt = text;
        // The prompt lasts 0.08 s of unscaled time, so a caller has to call this every frame to
        // keep it on screen. It still expires normally while Time.timeScale is 0.
        promptUntilTime = Time.unscaledTime + PromptDuration;
    }

    public void ShowDemonOffer(DemonDialogue demon, PlayerHealth health)
    {
        activeDemon = demon;
        activePlayerHealth = health;
        showingDealResult = false;
        useScrollPresentation = false;
        // A null demon still opens the panel with a fallback title and an empty body. Accepting it
        // then just closes the panel.
        dialogueTitle = demon != null ? demon.demonName : "Демон";
        dialogueBody = demon != null ? demon.offerText : string.Empty;
        isDialogueOpen = true;
    }

    public void ShowMessage(string title, string body)
    {
        activeDemon = null;
        activePlayerHealth = null;
        // Plain messages open directly in result mode, so only the continue button and Escape act
        // on them.
        showingDealResult = true;
        useScrollPresentation = false;
        dialogueTitle = title;
        dialogueBody = body;
        isDialogueOpen = true;
    }

    public void ShowScroll(string title, string body)
    {
        activeDemon = null;
        activePlayerHealth = null;
        showingDealResult = true;
        useScrollPresentation = true;
        dialogueTitle = title;
        dialogueBody = body;
        // Resetting the offset makes each new scroll open at the top, not where the previous one
        // was left.
        scrollMessagePosition = Vector2.zero;
        isDialogueOpen = true;
    }

    private void AcceptCurrentDeal()
    {
        if (activeDemon == null)
        {
            CloseDialogue();
            return;
        }

        // The demon applies the deal and returns the text to show in either case. The panel then
        // switches to result mode in place instead of closing.
        bool accepted = activeDemon.AcceptDeal(activePlayerHealth, out string resultBody);
        showingDealResult = true;
        dialogueBody = resultBody;
        // On refusal the title is read again from the demon; on success the title already shown
        // stays.
        if (!accepted)
        {
            dialogueTitle = activeDemon.demonName;
        }
    }

    private void CloseDialogue()
    {
        isDialogueOpen = false;
        showingDealResult = false;
        useScrollPresentation = false;
        // Clearing both references means a later Enter or button press cannot apply the deal
        // again.
        activeDemon = null;
        activePlayerHealth = null;
    }

    private void DrawHealth()
    {
        if (playerHealth == null)
        {
            playerHealth = FindAnyObjectByType<PlayerHealth>();
        }

        if (playerHealth == null)
        {
            return;
        }

        Rect frameRect = new Rect(28f, 24f, 320f, 26f);
        Rect rect = new Rect(frameRect.x + 3f, frameRect.y + 3f, frameRect.width - 6f, frameRect.height - 6f);
        DrawRect(frameRect, new Color(0f, 0f, 0f, 0.78f));
        DrawRect(rect, maxHealthLossColor);
        // Both bars are measured against startingMaxHealth, so lost max health shows as the grey
        // strip on the right. Example: with starting 100, max 80 and current 50 on the 314 px
        // inner bar, the dark layer is 251.2 px wide and the red fill is 157 px. Mathf.Max(1, …)
        // avoids division by zero, and Clamp01 caps each bar at full width when a value exceeds
        // the starting maximum.
        float maxHealthFraction = Mathf.Clamp01((float)playerHealth.MaxHealth / Mathf.Max(1, playerHealth.startingMaxHealth));
        // With a starting maximum of zero or less, the current-health fill is drawn empty.
        float currentHealthFraction = (playerHealth.startingMaxHealth > 0)
            ? Mathf.Clamp01((float)playerHealth.CurrentHealth / playerHealth.startingMaxHealth)
            : 0f;
        DrawRect(new Rect(rect.x, rect.y, rect.width * maxHealthFraction, rect.height), new Color(0.28f, 0.07f, 0.06f, 1f));
        DrawRect(new Rect(rect.x, rect.y, rect.width * currentHealthFraction, rect.height), healthFillColor);
        GUI.Label(new Rect(frameRect.x, frameRect.y + 30f, frameRect.width, 22f), $"{playerHealth.CurrentHealth}/{playerHealth.MaxHealth} HP", promptStyle);
    }

    private void DrawCurse()
    {
        if (playerCurse == null)
        {
            playerCurse = FindAnyObjectByType<PlayerCurse>();
        }

        if (playerCurse == null)
        {
            return;
        }

        Rect frameRect = new Rect(28f, 78f, 320f, 18f);
        Rect rect = new Rect(frameRect.x + 3f, frameRect.y + 3f, frameRect.width - 6f, frameRect.height - 6f);
        DrawRect(frameRect, new Color(0f, 0f, 0f, 0.74f));
        DrawRect(rect, new Color(0.08f, 0.02f, 0.04f, 1f));
        // The fill width scales with NormalizedCurse exactly as reported, with no clamp applied
        // here.
        DrawRect(new Rect(rect.x, rect.y, rect.width * playerCurse.NormalizedCurse, rect.height), curseFillColor);
        GUI.Label(new Rect(frameRect.x, frameRect.y + 20f, frameRect.width, 22f), $"Проклятье {playerCurse.CurrentCurse}/{playerCurse.maxCurse}", promptStyle);
    }

    private void DrawLoot()
    {
        if (playerLootInventory == null)
        {
            playerLootInventory = FindAnyObjectByType<PlayerLootInventory>();
        }

        // The beam counter appears only while at least one charge is held.
        if (playerLootInventory == null || playerLootInventory.BeamCharges <= 0)
        {
            return;
        }

        Rect rect = new Rect(28f, 124f, 176f, 26f);
        DrawRect(rect, new Color(0f, 0f, 0f, 0.68f));
        GUI.Label(rect, $"G: Лучи {playerLootInventory.BeamCharges}", promptStyle);
    }

    private void DrawPrompt()
    {
        // The prompt is hidden while any panel is open, even if it has not yet expired.
        if (string.IsNullOrEmpty(prompt) || Time.unscaledTime > promptUntilTime || isDialogueOpen)
        {
            return;
        }

        Vector2 promptSize = promptStyle.CalcSize(new GUIContent(prompt));
        // The box is the text width plus 18 px of padding on each side, centred horizontally and
        // placed 120 px above the bottom edge.
        Rect rect = new Rect(
            (Screen.width - promptSize.x) * 0.5f - 18f,
            Screen.height - 120f,
            promptSize.x + 36f,
            38f);
        DrawRect(rect, new Color(0f, 0f, 0f, 0.72f));
        GUI.Label(rect, prompt, promptStyle);
    }

    private void DrawDialogue()
    {
        // Example: on a 1920 px wide screen the panel is 720 px wide at x = 600. On a 600 px
        // screen it shrinks to 520 px to keep 40 px margins.
        float panelWidth = Mathf.Min(720f, Screen.width - 80f);
        // Result mode is 50 px shorter, and either way the panel stays anchored 44 px above the
        // bottom edge.
        float panelHeight = showingDealResult ? 210f : 260f;
        Rect rect = new Rect((Screen.width - panelWidth) * 0.5f, Screen.height - panelHeight - 44f, panelWidth, panelHeight);

        DrawRect(rect, panelColor);
        DrawRect(new Rect(rect.x, rect.y, rect.width, 2f), lineColor);
        GUI.Label(new Rect(rect.x + 28f, rect.y + 20f, rect.width - 56f, 34f), dialogueTitle, titleStyle);
        GUI.Label(new Rect(rect.x + 28f, rect.y + 66f, rect.width - 56f, 108f), dialogueBody, bodyStyle);

        if (showingDealResult)
        {
            if (GUI.Button(new Rect(rect.x + rect.width - 178f, rect.y + rect.height - 58f, 150f, 34f), "Продолжить", buttonStyle))
            {
                CloseDialogue();
            }

            return;
        }

        // The accept button shows the demon's max-health cost, so the price is visible before
        // accepting.
        string acceptLabel = activeDemon != null ? $"Принять (-{activeDemon.maxHealthCost} max HP)" : "Принять";
        if (GUI.Button(new Rect(rect.x + rect.width - 368f, rect.y + rect.height - 58f, 170f, 34f), acceptLabel, buttonStyle))
        {
            AcceptCurrentDeal();
        }

        if (GUI.Button(new Rect(rect.x + rect.width - 178f, rect.y + rect.height - 58f, 150f, 34f), "Отказаться", buttonStyle))
        {
            CloseDialogue();
        }
    }

    private void DrawScrollMessage()
    {
        DrawRect(new Rect(0f, 0f, Screen.width, Screen.height), new Color(0f, 0f, 0f, 0.48f));

        // Each side is clamped between a minimum and a maximum. A 1280×720 screen gets a 780×560
        // scroll, and a very small screen still gets at least 260×300 even when that overflows it.
        float width = Mathf.Min(780f, Mathf.Max(260f, Screen.width - 48f));
        float height = Mathf.Min(560f, Mathf.Max(300f, Screen.height - 70f));
        Rect rect = new Rect((Screen.width - width) * 0.5f, (Screen.height - height) * 0.5f, width, height);

        // Without a texture, the parchment is built from flat rectangles: paper, darker top and
        // bottom edges, translucent side edges and a rule under the title.
        if (scrollBackgroundTexture != null)
        {
            GUI.DrawTexture(rect, scrollBackgroundTexture, ScaleMode.StretchToFill, true);
        }
        else
        {
            DrawRect(rect, scrollPaperColor);
            DrawRect(new Rect(rect.x, rect.y, rect.width, 12f), scrollEdgeColor);
            DrawRect(new Rect(rect.x, rect.yMax - 12f, rect.width, 12f), scrollEdgeColor);
            DrawRect(new Rect(rect.x, rect.y, 18f, rect.height), new Color(scrollEdgeColor.r, scrollEdgeColor.g, scrollEdgeColor.b, 0.55f));
            DrawRect(new Rect(rect.xMax - 18f, rect.y, 18f, rect.height), new Color(scrollEdgeColor.r, scrollEdgeColor.g, scrollEdgeColor.b, 0.55f));
            DrawRect(new Rect(rect.x + 34f, rect.y + 58f, rect.width - 68f, 2f), new Color(scrollEdgeColor.r, scrollEdgeColor.g, scrollEdgeColor.b, 0.45f));
        }

        GUI.Label(new Rect(rect.x + 42f, rect.y + 24f, rect.width - 84f, 34f), dialogueTitle, scrollTitleStyle);

        Rect viewRect = new Rect(rect.x + 42f, rect.y + 78f, rect.width - 84f, rect.height - 146f);
        // The height is measured 20 px narrower than the view to leave room for the vertical
        // scrollbar.
        float contentHeight = scrollBodyStyle.CalcHeight(new GUIContent(dialogueBody), viewRect.width - 20f);
        // The content area is never shorter than the view, and it gets 12 px of padding below the
        // text.
        Rect contentRect = new Rect(0f, 0f, viewRect.width - 20f, Mathf.Max(viewRect.height, contentHeight + 12f));
        // The returned offset is stored so dragging or wheel scrolling persists across GUI events.
        // The vertical scrollbar is forced on only when the text overflows the view.
        scrollMessagePosition = GUI.BeginScrollView(viewRect, scrollMessagePosition, contentRect, false, contentHeight > viewRect.height);
        GUI.Label(new Rect(0f, 0f, contentRect.width, contentHeight), dialogueBody, scrollBodyStyle);
        GUI.EndScrollView();

        if (GUI.Button(new Rect(rect.x + rect.width - 182f, rect.yMax - 52f, 140f, 32f), "Закрыть", buttonStyle))
        {
            CloseDialogue();
        }
    }

    private void EnsureStyles()
    {
        // The styles are built once, from the colours set at the first OnGUI call, so later colour
        // changes do not reach them.
        if (titleStyle != null)
        {
            return;
        }

        titleStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 22,
            fontStyle = FontStyle.Bold,
            normal = { textColor = new Color(0.86f, 0.78f, 0.62f, 1f) }
        };
        bodyStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 18,
            wordWrap = true,
            normal = { textColor = new Color(0.92f, 0.90f, 0.84f, 1f) }
        };
        promptStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 17,
            alignment = TextAnchor.MiddleCenter,
            normal = { textColor = new Color(0.93f, 0.88f, 0.74f, 1f) }
        };
        buttonStyle = new GUIStyle(GUI.skin.button)
        {
            fontSize = 15,
            fontStyle = FontStyle.Bold
        };
        scrollTitleStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 24,
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.MiddleCenter,
            normal = { textColor = scrollInkColor }
        };
        // Rich text is enabled for parchment bodies, so markup tags in ShowScroll text are
        // interpreted.
        scrollBodyStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 18,
            wordWrap = true,
            richText = true,
            normal = { textColor = scrollInkColor }
        };
    }

    private static void DrawRect(Rect rect, Color color)
    {
        // Tints the shared white texture with GUI.color to fill a solid rectangle. It then
        // restores the previous colour so later controls are not tinted.
        Color previousColor = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(rect, Texture2D.whiteTexture);
        GUI.color = previousColor;
    }

    private static bool WasAcceptPressedThisFrame()
    {
        // Keyboard.current is null when no keyboard is present, and then no key counts as pressed.
        // Both the main and the numpad Enter keys count as accept.
        return Keyboard.current != null &&
               (Keyboard.current.enterKey.wasPressedThisFrame || Keyboard.current.numpadEnterKey.wasPressedThisFrame);
    }

    private static bool WasCancelPressedThisFrame()
    {
        return Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame;
    }
}
