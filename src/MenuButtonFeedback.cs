/*
 * Gives a legacy UI Text button hover, press and disabled feedback by easing the text's color and
 * scale, and plays a short click on hover and press. Pointer and selection events only set the
 * pointerInside and pressed flags, and Update eases toward the color and scale those flags pick.
 * It uses unscaled time, so the feedback still animates while the game is paused. When no clip is
 * assigned, a tone-plus-noise click is synthesized once and shared by every instance through
 * static fields.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[DisallowMultipleComponent]
public sealed class MenuButtonFeedback : MonoBehaviour,
    IPointerEnterHandler,
    IPointerExitHandler,
    IPointerDownHandler,
    IPointerUpHandler,
    ISelectHandler,
    IDeselectHandler
{
    [Header("Text")]
    public Text targetText;
    public Color highlightedColor = new Color(1f, 0.86f, 0.44f, 1f);
    public Color pressedColor = new Color(1f, 0.66f, 0.25f, 1f);
    [Min(1f)] public float hoverScale = 1f;
    [Min(1f)] public float pressedScale = 1f;
    [Min(1f)] public float transitionSpeed = 16f;

    [Header("Sound")]
    public AudioSource audioSource;
    public AudioClip hoverClip;
    public AudioClip clickClip;
    [Range(0f, 1f)] public float hoverVolume = 0.32f;
    [Range(0f, 1f)] public float clickVolume = 0.42f;

    private static AudioClip generatedHoverClip;
    private static AudioClip generatedClickClip;

    private Button button;
    /// <summary>
    /// Records which Text the normal color and scale came from, so they are captured again only
    /// when targetText changes.
    /// </summary>
    private Text cachedTargetText;
    private RectTransform textTransform;
    private Color normalColor = Color.white;
    private Vector3 normalScale = Vector3.one;
    private bool pointerInside;
    private bool pressed;

    private void Awake()
    {
        ResolveDefaults();
        ApplyImmediateState();
    }

    private void OnEnable()
    {
        ResolveDefaults();
        // Flags are cleared on enable so a button hidden while hovered does not come back
        // highlighted.
        pointerInside = false;
        pressed = false;
        ApplyImmediateState();
    }

    private void Update()
    {
        ResolveDefaults();

        if (targetText != null)
        {
            // Lerp clamps its factor, so at speed 16 and 60 fps about 27% of the gap closes per
            // frame, and a long frame snaps straight to the target.
            targetText.color = Color.Lerp(
                targetText.color,
                GetTargetColor(),
                Time.unscaledDeltaTime * transitionSpeed);
        }

        if (textTransform != null)
        {
            textTransform.localScale = Vector3.Lerp(
                textTransform.localScale,
                GetTargetScale(),
                Time.unscaledDeltaTime * transitionSpeed);
        }
    }

    public void ResolveDefaults()
    {
        if (button == null)
            button = GetComponent<Button>();

        if (targetText == null)
            targetText = GetComponentInChildren<Text>(true);

        if (targetText != null && cachedTargetText != targetText)
        {
            cachedTargetText = targetText;
            textTransform = targetText.rectTransform;
            // The normal color and scale are whatever the text has when first seen, so a tint
            // applied before then becomes the resting state.
            normalColor = targetText.color;
            normalScale = textTransform != null ? textTransform.localScale : Vector3.one;
        }

        if (audioSource == null)
            audioSource = GetComponent<AudioSource>();

        // Adds an AudioSource when none exists, so audioSource is non-null after this call.
        if (audioSource == null)
            audioSource = gameObject.AddComponent<AudioSource>();

        audioSource.playOnAwake = false;
        audioSource.loop = false;
        audioSource.spatialBlend = 0f;
        // Plays in 2D and ignores AudioListener.pause, so the clicks still sound in a paused menu.
        audioSource.ignoreListenerPause = true;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!CanInteract())
            return;

        pointerInside = true;
        // A small random pitch range keeps repeated hovers from sounding identical.
        PlayFeedback(hoverClip != null ? hoverClip : GetGeneratedHoverClip(),
            hoverVolume, 0.96f, 1.04f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Exit always clears both flags, even when not interactable, so a button disabled while
        // hovered does not stay lit.
        pointerInside = false;
        pressed = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!CanInteract())
            return;

        pressed = true;
        PlayFeedback(clickClip != null ? clickClip : GetGeneratedClickClip(),
            clickVolume, 0.98f, 1.02f);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        pressed = false;
    }

    /// <summary>
    /// Keyboard or gamepad selection through the EventSystem is treated like hover.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        if (CanInteract())
            pointerInside = true;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        pointerInside = false;
        pressed = false;
    }

    private bool CanInteract()
    {
        return isActiveAndEnabled && (button == null || button.interactable);
    }

    private Color GetTargetColor()
    {
        // The disabled state is checked first and overrides pressed and hover by blending 45% of
        // the way to gray; scale has no disabled case.
        if (!CanInteract())
            return Color.Lerp(normalColor, Color.gray, 0.45f);

        if (pressed)
            return pressedColor;

        return pointerInside ? highlightedColor : normalColor;
    }

    private Vector3 GetTargetScale()
    {
        if (pressed)
            return normalScale * pressedScale;

        return pointerInside ? normalScale * hoverScale : normalScale;
    }

    private void ApplyImmediateState()
    {
        if (targetText != null)
            targetText.color = GetTargetColor();

        if (textTransform != null)
            textTransform.localScale = GetTargetScale();
    }

    private void PlayFeedback(AudioClip clip, float volume, float minPitch, float maxPitch)
    {
        if (clip == null || audioSource == null)
            return;

        audioSource.pitch = Random.Range(minPitch, maxPitch);
        audioSource.PlayOneShot(clip, volume);
    }

    private static AudioClip GetGeneratedHoverClip()
    {
        if (generatedHoverClip == null)
            generatedHoverClip = CreateClickClip("Menu_Hover_Click", 0.048f, 1160f, 1880f, 0.18f, 0.85f);

        return generatedHoverClip;
    }

    private static AudioClip GetGeneratedClickClip()
    {
        if (generatedClickClip == null)
            generatedClickClip = CreateClickClip("Menu_Press_Click", 0.065f, 820f, 1420f, 0.24f, 1f);

        return generatedClickClip;
    }

    private static AudioClip CreateClickClip(
        string clipName,
        float duration,
        float lowFrequency,
        float highFrequency,
        float noiseAmount,
        float gain)
    {
        const int sampleRate = 44100;
        // At least one sample; the 0.048 s hover clip, for example, gets ceil(2116.8) = 2117
        // samples.
        int sampleCount = Mathf.Max(1, Mathf.CeilToInt(sampleRate * duration));
        float[] samples = new float[sampleCount];
        // Fixed seed, so the generated noise is the same every time the clip is built.
        uint randomState = 1831565813u;

        for (int i = 0; i < sampleCount; i++)
        {
            float time = i / (float)sampleRate;
            float normalized = sampleCount > 1 ? i / (float)(sampleCount - 1) : 1f;
            // Exponential decay times a linear ramp that reaches exactly zero on the last sample,
            // so the clip ends in silence.
            float envelope = Mathf.Exp(-time * 72f) * (1f - normalized);
            float tone = Mathf.Sin(2f * Mathf.PI * lowFrequency * time) * 0.42f
                + Mathf.Sin(2f * Mathf.PI * highFrequency * time) * 0.24f;

            // One 32-bit xorshift step per sample advances the noise state.
            randomState ^= randomState << 13;
            randomState ^= randomState >> 17;
            randomState ^= randomState << 5;
            // Maps the low 16 bits to the range -1..1: 0 gives -1 and 65535 gives 1.
            float noise = ((randomState & 65535u) / 32767.5f) - 1f;

            samples[i] = Mathf.Clamp((tone + noise * noiseAmount) * envelope * gain, -1f, 1f);
        }

        // Mono, 44.1 kHz and not streamed; the samples are written starting at offset 0.
        AudioClip clip = AudioClip.Create(clipName, sampleCount, 1, sampleRate, false);
        clip.SetData(samples, 0);
        return clip;
    }
}
