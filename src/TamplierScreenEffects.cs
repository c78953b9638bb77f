/*
 * Draws three timed full-screen overlays with IMGUI and plays generated sounds for two of them.
 * Damage and death arrive as events from a PlayerHealth, which Awake, OnEnable and Update
 * subscribe to, while a curse level read from PlayerCurse each frame drives hallucinations on a
 * randomized schedule. Each effect stores only an end time on the unscaled clock, and OnGUI
 * derives a fading intensity from the time left, so overlays still fade while the time scale is
 * zero. Audio clips are synthesized on first use and cached in fields.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class TamplierScreenEffects : MonoBehaviour
{
    [Header("References")]
    public PlayerHealth playerHealth;
    public PlayerCurse playerCurse;
    public AudioSource audioSource;

    [Header("Damage Flash")]
    [Min(0f)]
    public float damageFlashDuration = 0.34f;
    [Range(0f, 1f)]
    public float damageFlashAlpha = 0.45f;
    public Color damageFlashColor = new Color(0.86f, 0f, 0f, 1f);

    [Header("Curse Hallucination")]
    [Min(0f)]
    public int curseThreshold = 50;
    [Min(5f)]
    public float hallucinationInterval = 120f;
    [Min(0f)]
    public float hallucinationRandomOffset = 24f;
    [Min(0.05f)]
    public float hallucinationDuration = 1.35f;
    [Range(0f, 1f)]
    public float hallucinationAlpha = 0.38f;
    public Color hallucinationColor = new Color(0.42f, 0.02f, 0.08f, 1f);

    [Header("Death Time Loop")]
    [Min(0.1f)]
    public float deathWarpDuration = 2.1f;
    [Range(0f, 1f)]
    public float deathWarpAlpha = 0.72f;
    public Color deathWarpColor = new Color(0.5f, 0.75f, 1f, 1f);

    /// <summary>
    /// Built lazily by the Create methods on first play, then reused.
    /// </summary>
    private AudioClip generatedCreepyClip;
    private AudioClip generatedDeathWarpClip;
    /// <summary>
    /// End times on Time.unscaledTime; an overlay draws only while the current unscaled time is
    /// before its end.
    /// </summary>
    private float damageFlashUntil;
    /// <summary>
    /// Compared against Time.time, so this schedule does not advance while the time scale is zero.
    /// </summary>
    private float nextHallucinationTime;
    private float hallucinationUntil;
    private float deathWarpUntil;
    private Texture2D whiteTexture;

    private void Awake()
    {
        ResolveReferences();
        EnsureAudioSource();
        Subscribe();
        // Scheduling here keeps the field from starting at zero, which would fire a hallucination
        // on the first frame above the threshold.
        ScheduleNextHallucination();
    }

    private void OnEnable()
    {
        Subscribe();
    }

    private void OnDisable()
    {
        Unsubscribe();
    }

    private void Update()
    {
        // This runs every frame, so while no PlayerHealth or PlayerCurse exists the scene search
        // repeats each frame. A health found here, after OnEnable, is subscribed to at once.
        PlayerHealth subscribedHealth = playerHealth;
        ResolveReferences();
        if (playerHealth != subscribedHealth)
            Subscribe();

        // The schedule is not pushed back while the curse is low, so a time that passed meanwhile
        // fires as soon as the threshold is reached.
        if (playerCurse == null || playerCurse.CurrentCurse < curseThreshold)
            return;

        if (Time.time >= nextHallucinationTime)
            StartHallucination();
    }

    private void OnGUI()
    {
        DrawDamageFlash();
        DrawHallucination();
        DrawDeathWarp();
    }

    private void OnDamaged(PlayerHealth health, int amount)
    {
        // A new positive hit restarts the fade from full strength; zero or negative amounts show
        // nothing.
        if (amount > 0)
            damageFlashUntil = Time.unscaledTime + damageFlashDuration;
    }

    private void StartHallucination()
    {
        hallucinationUntil = Time.unscaledTime + hallucinationDuration;
        PlayCreepySound();
        ScheduleNextHallucination();
    }

    private void OnDied(PlayerHealth health)
    {
        deathWarpUntil = Time.unscaledTime + deathWarpDuration;
        PlayDeathWarpSound();
    }

    private void DrawDamageFlash()
    {
        float remaining = damageFlashUntil - Time.unscaledTime;
        if (remaining <= 0f || damageFlashDuration <= 0f)
            return;

        // Linear fade from 1 to 0; with 0.17 s left of 0.34 the intensity is 0.5 and alpha is 0.45
        // × 0.5 = 0.225.
        float intensity = Mathf.Clamp01(remaining / damageFlashDuration);
        Color color = damageFlashColor;
        color.a = damageFlashAlpha * intensity;
        DrawFullscreen(color);
    }

    private void DrawHallucination()
    {
        float remaining = hallucinationUntil - Time.unscaledTime;
        if (remaining <= 0f || hallucinationDuration <= 0f)
            return;

        float intensity = Mathf.Clamp01(remaining / hallucinationDuration);
        // The sine at 70 radians per second, taken as an absolute value below, makes the tint
        // flicker between clear and its faded peak.
        float pulse = Random.Range(0.25f, 1f) * Mathf.Sin(Time.unscaledTime * 70f);

        Color color = hallucinationColor;
        color.a = hallucinationAlpha * intensity * Mathf.Abs(pulse);
        DrawFullscreen(color);

        // On roughly 55 percent of draw calls a dark horizontal band of random height appears.
        if (Random.value > 0.45f)
        {
            Color bandColor = Color.black;
            bandColor.a = 0.18f * intensity;
            float height = Random.Range(8f, 32f);
            Rect band = new Rect(
                0f,
                Random.Range(0f, Screen.height - height),
                Screen.width,
                height);
            DrawRect(band, bandColor);
        }
    }

    private void DrawDeathWarp()
    {
        float remaining = deathWarpUntil - Time.unscaledTime;
        if (remaining <= 0f || deathWarpDuration <= 0f)
            return;

        float intensity = Mathf.Clamp01(remaining / deathWarpDuration);
        // Runs from 0 at death to 1 when the warp ends.
        float elapsed = 1f - intensity;

        Color color = deathWarpColor;
        color.a = deathWarpAlpha * intensity;
        DrawFullscreen(color);

        Color darken = Color.black;
        // Darkening grows from 0.20 to 0.55 alpha as the warp progresses.
        darken.a = 0.20f + 0.35f * elapsed;
        DrawFullscreen(darken);

        const int rings = 9;
        for (int i = 0; i < rings; i++)
        {
            // Rings sit 1/9 apart and drift outward by 2.4/9 over the effect; Mathf.Lerp clamps t,
            // so ring 8 reaches full size once elapsed passes 1/2.4 ≈ 0.42.
            float t = (i + elapsed * 2.4f) / rings;
            float ringWidth = Mathf.Lerp(
                Screen.width * 0.18f,
                Screen.width * 1.18f,
                t);
            float ringHeight = Mathf.Lerp(
                Screen.height * 0.12f,
                Screen.height * 1.12f,
                t);

            Rect ring = new Rect(
                (Screen.width - ringWidth) * 0.5f,
                (Screen.height - ringHeight) * 0.5f,
                ringWidth,
                ringHeight);

            // Alternates between the warp colour and white.
            Color ringColor = i % 2 == 0 ? deathWarpColor : Color.white;
            ringColor.a = 0.12f * intensity;

            // Four 3-pixel strips draw each ring as an outline rather than a filled rectangle.
            DrawRect(new Rect(ring.x, ring.y, ring.width, 3f), ringColor);
            DrawRect(new Rect(ring.x, ring.yMax - 3f, ring.width, 3f), ringColor);
            DrawRect(new Rect(ring.x, ring.y, 3f, ring.height), ringColor);
            DrawRect(new Rect(ring.xMax - 3f, ring.y, 3f, ring.height), ringColor);
        }
    }

    private void PlayCreepySound()
    {
        EnsureAudioSource();
        if (audioSource == null)
            return;

        if (generatedCreepyClip == null)
            generatedCreepyClip = CreateCreepyClip();

        // Pitch is a property of the shared source, so PlayDeathWarpSound sets it back to 1.
        audioSource.pitch = Random.Range(0.92f, 1.06f);
        audioSource.PlayOneShot(generatedCreepyClip, 0.45f);
    }

    private void PlayDeathWarpSound()
    {
        EnsureAudioSource();
        if (audioSource == null)
            return;

        if (generatedDeathWarpClip == null)
            generatedDeathWarpClip = CreateDeathWarpClip();

        audioSource.pitch = 1f;
        audioSource.PlayOneShot(generatedDeathWarpClip, 0.62f);
    }

    private void ResolveReferences()
    {
        // Only empty fields are filled, trying this GameObject first and then any object in the
        // scene, so assigned references are kept.
        if (playerHealth == null)
        {
            playerHealth = GetComponent<PlayerHealth>();
            if (playerHealth == null)
                playerHealth = FindAnyObjectByType<PlayerHealth>();
        }

        if (playerCurse == null)
        {
            playerCurse = GetComponent<PlayerCurse>();
            if (playerCurse == null)
                playerCurse = FindAnyObjectByType<PlayerCurse>();
        }
    }

    private void Subscribe()
    {
        ResolveReferences();

        if (playerHealth != null)
        {
            // Removing before adding keeps one registration each, even though Awake, OnEnable and
            // Update can all call this.
            playerHealth.Damaged -= OnDamaged;
            playerHealth.Damaged += OnDamaged;
            playerHealth.Died -= OnDied;
            playerHealth.Died += OnDied;
        }
    }

    private void Unsubscribe()
    {
        if (playerHealth != null)
        {
            playerHealth.Damaged -= OnDamaged;
            playerHealth.Died -= OnDied;
        }
    }

    private void EnsureAudioSource()
    {
        if (audioSource == null)
            audioSource = GetComponent<AudioSource>();

        if (audioSource == null)
            audioSource = gameObject.AddComponent<AudioSource>();

        // Set on every call, overriding whatever the source had before; ignoreListenerPause lets
        // the sounds play while AudioListener.pause is set.
        audioSource.playOnAwake = false;
        audioSource.loop = false;
        audioSource.spatialBlend = 0f;
        audioSource.ignoreListenerPause = true;
    }

    private void ScheduleNextHallucination()
    {
        float randomOffset = Random.Range(-hallucinationRandomOffset, hallucinationRandomOffset);
        // The floor keeps the gap at least 5 s; with an interval of 5 and offset of 24 a draw of
        // −24 gives −19, raised to 5.
        nextHallucinationTime = Time.time + Mathf.Max(5f, hallucinationInterval + randomOffset);
    }

    private void DrawFullscreen(Color color)
    {
        DrawRect(new Rect(0f, 0f, Screen.width, Screen.height), color);
    }

    private void DrawRect(Rect rect, Color color)
    {
        if (whiteTexture == null)
            whiteTexture = Texture2D.whiteTexture;

        // Restoring GUI.color keeps the tint from affecting later GUI drawing.
        Color previous = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(rect, whiteTexture);
        GUI.color = previous;
    }

    private static AudioClip CreateCreepyClip()
    {
        const int sampleRate = 44100;
        const float duration = 2.1f;
        // 44100 × 2.1 = 92610 samples.
        int sampleCount = Mathf.CeilToInt(sampleRate * duration);
        float[] samples = new float[sampleCount];
        // The xorshift state starts from the same seed on each call, so the noise is identical
        // every time a clip is built.
        uint seed = 0x1234567;

        for (int i = 0; i < sampleCount; i++)
        {
            float t = (float)i / sampleRate;
            // Half-sine envelope: silent at both ends, full level at the midpoint.
            float envelope = Mathf.Sin(Mathf.Clamp01(t / duration) * Mathf.PI);
            float wave = Mathf.Sin(2f * Mathf.PI * 54f * t) * 0.38f;
            // The second tone's frequency term wobbles 14 either side of 91 at 3.7 radians per
            // second.
            float detune = Mathf.Sin(2f * Mathf.PI * (91f + Mathf.Sin(t * 3.7f) * 14f) * t) * 0.18f;

            seed ^= seed << 13;
            seed ^= seed >> 17;
            seed ^= seed << 5;
            // The low 16 bits map to [-1, 1]: 0 gives −1, 65535 gives 1.
            float noise = ((seed & 0xffff) / 32767.5f) - 1f;

            // Peak magnitude is (0.38 + 0.18 + 0.08) × 0.5 = 0.32 at most.
            samples[i] = Mathf.Clamp((wave + detune + noise * 0.08f) * envelope * 0.5f, -1f, 1f);
        }

        // One channel, not streamed, so SetData fills the whole clip at once.
        AudioClip clip = AudioClip.Create("Generated_Curse_Hallucination", sampleCount, 1, sampleRate, false);
        clip.SetData(samples, 0);
        return clip;
    }

    private static AudioClip CreateDeathWarpClip()
    {
        const int sampleRate = 44100;
        const float duration = 2.35f;
        // 44100 × 2.35 = 103635 samples.
        int sampleCount = Mathf.CeilToInt(sampleRate * duration);
        float[] samples = new float[sampleCount];

        for (int i = 0; i < sampleCount; i++)
        {
            float t = (float)i / sampleRate;
            float progress = Mathf.Clamp01(t / duration);
            float envelope = Mathf.Sin(progress * Mathf.PI);
            float sweep = Mathf.Lerp(120f, 38f, progress);
            // The low tone's term falls from 120 to 38 and fades out while the shimmer, rising
            // from 720 to 930, fades in.
            float lowWave = Mathf.Sin(2f * Mathf.PI * sweep * t) * (1f - progress);
            float shimmer = Mathf.Sin(2f * Mathf.PI * (720f + 210f * progress) * t) * progress * 0.22f;
            float value = (lowWave * 0.55f + shimmer) * envelope;
            samples[i] = Mathf.Clamp(value, -1f, 1f);
        }

        AudioClip clip = AudioClip.Create("Generated_Time_Loop_Death", sampleCount, 1, sampleRate, false);
        clip.SetData(samples, 0);
        return clip;
    }
}
