/*
 * Plays a looping forest bed, a looping music track and wolf howls at random intervals, all as 2D
 * sources on child objects. Awake fills missing clips from Resources, builds or reuses the three
 * sources and sets the first howl time, and Start begins the loops. Every frame the volumes are
 * recomputed as inspector level times the music or ambience setting stored in PlayerPrefs, so a
 * changed setting is heard without a restart.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class TamplierAmbientAudio : MonoBehaviour
{
    [Header("Clips")]
    public AudioClip forestLoopClip;
    public AudioClip gameMusicClip;
    public AudioClip[] wolfHowlClips;

    [Header("Volume")]
    [Range(0f, 1f)]
    public float forestVolume = 0.34f;
    [Range(0f, 1f)]
    public float gameMusicVolume = 0.22f;
    [Range(0f, 1f)]
    public float wolfVolume = 0.48f;

    [Header("Wolf Timing")]
    public Vector2 wolfDelayRange = new Vector2(55f, 125f);
    public Vector2 wolfPitchRange = new Vector2(0.82f, 1.04f);

    private const string MusicVolumeKey = "Tamplier.MusicVolume";
    private const string AmbienceVolumeKey = "Tamplier.AmbienceVolume";

    private AudioSource forestSource;
    private AudioSource gameMusicSource;
    private AudioSource wolfSource;
    private float nextWolfTime;

    private void Awake()
    {
        LoadDefaults();
        EnsureSources();
        ScheduleNextWolf();
    }

    private void Start()
    {
        PlayLoop(forestSource, forestLoopClip, forestVolume);
        PlayLoop(gameMusicSource, gameMusicClip, gameMusicVolume);
        // PlayLoop writes the raw inspector volume, so the saved settings must be reapplied after
        // it.
        ApplySavedVolumes();
    }

    private void Update()
    {
        ApplySavedVolumes();

        if (wolfHowlClips == null || wolfHowlClips.Length == 0 || Time.time < nextWolfTime)
        {
            return;
        }

        AudioClip clip = wolfHowlClips[Random.Range(0, wolfHowlClips.Length)];
        if (clip != null && wolfSource != null)
        {
            // Min and Max let the range be entered in either order; with the defaults the pitch
            // falls between 0.82 and 1.04.
            wolfSource.pitch = Random.Range(Mathf.Min(wolfPitchRange.x, wolfPitchRange.y), Mathf.Max(wolfPitchRange.x, wolfPitchRange.y));
            // PlayOneShot's argument scales the source volume, which already holds wolfVolume times
            // ambience, so the howl plays at that, e.g. 0.48 × 0.75 = 0.36.
            wolfSource.PlayOneShot(clip);
        }

        // Reached even when the picked clip is null, so a missing entry skips one howl instead of
        // retrying every frame.
        ScheduleNextWolf();
    }

    private void LoadDefaults()
    {
        if (forestLoopClip == null)
        {
            forestLoopClip = Resources.Load<AudioClip>("Audio/Ambience/Forest_Creepy");
        }

        // Unlike the forest clip, this replaces an inspector-assigned clip whenever the resource
        // loads.
        AudioClip menuMusic = Resources.Load<AudioClip>("Menu/Curse of the Grail");
        if (menuMusic != null)
        {
            gameMusicClip = menuMusic;
        }

        if (wolfHowlClips == null || wolfHowlClips.Length == 0)
        {
            // Only used when the inspector list is empty; the loaded clips are narrowed by
            // FilterByName with "Wolf".
            wolfHowlClips = Resources.LoadAll<AudioClip>("Audio/Ambience").FilterByName("Wolf");
        }
    }

    private void EnsureSources()
    {
        forestSource = CreateSource("Forest_Ambience_Source", true, forestVolume);
        gameMusicSource = CreateSource("Menu_Ambient_Music_Source", true, gameMusicVolume);
        wolfSource = CreateSource("Wolf_Howl_Source", false, wolfVolume);
        ApplySavedVolumes();
    }

    public void ApplySavedVolumes()
    {
        // With nothing stored, music uses 0.8 and ambience 0.75, so the forest plays at 0.34 ×
        // 0.75 = 0.255 and the music at 0.22 × 0.8 = 0.176.
        float musicVolume = PlayerPrefs.GetFloat(MusicVolumeKey, 0.8f);
        float ambienceVolume = PlayerPrefs.GetFloat(AmbienceVolumeKey, 0.75f);

        if (forestSource != null)
        {
            forestSource.volume = forestVolume * ambienceVolume;
        }

        if (gameMusicSource != null)
        {
            gameMusicSource.volume = gameMusicVolume * musicVolume;
        }

        if (wolfSource != null)
        {
            wolfSource.volume = wolfVolume * ambienceVolume;
        }
    }

    private AudioSource CreateSource(string sourceName, bool loop, float volume)
    {
        // Reusing a child with the same name keeps repeated setup from stacking duplicate holders.
        Transform existing = transform.Find(sourceName);
        GameObject holder = existing != null ? existing.gameObject : new GameObject(sourceName);
        holder.transform.SetParent(transform, false);

        AudioSource source = holder.GetComponent<AudioSource>();
        if (source == null)
        {
            source = holder.AddComponent<AudioSource>();
        }

        source.playOnAwake = false;
        source.loop = loop;
        source.volume = volume;
        // Zero makes the source fully 2D, and ignoreListenerPause keeps it sounding while
        // AudioListener.pause is set.
        source.spatialBlend = 0f;
        source.ignoreListenerPause = true;
        return source;
    }

    private static void PlayLoop(AudioSource source, AudioClip clip, float volume)
    {
        if (source == null || clip == null)
        {
            return;
        }

        source.clip = clip;
        source.volume = volume;
        source.loop = true;
        // Checking isPlaying keeps a second call from restarting a loop already running.
        if (!source.isPlaying)
        {
            source.Play();
        }
    }

    private void ScheduleNextWolf()
    {
        float min = Mathf.Min(wolfDelayRange.x, wolfDelayRange.y);
        float max = Mathf.Max(wolfDelayRange.x, wolfDelayRange.y);
        nextWolfTime = Time.time + Random.Range(min, max);
    }
}
