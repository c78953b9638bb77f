/*
 * Plays the player's one-shot sounds through one shared 2D AudioSource: timed footsteps, a landing
 * sound, damage and death sounds driven by PlayerHealth events, and public Play methods that other
 * components call for jumps, attacks, beams, loot and object handling. Each frame it re-resolves
 * references, paces footsteps from the controller's grounded state and speed, and compares the
 * grounded state with the last frame to detect landings. Footstep clips come from the inspector or
 * from Resources under "Audio/Footsteps", split by name. Any action clip list left empty gets one
 * mono clip synthesized in code. Every sound goes through PlayRandom, which picks a clip at random
 * and randomizes pitch.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class PlayerActionAudio : MonoBehaviour
{
    [Header("References")]
    public TamplierThirdPersonController controller;
    /// <summary>
    /// Its Damaged and Died events are subscribed in Subscribe, so replacing this reference at
    /// runtime leaves the handlers on the old instance.
    /// </summary>
    public PlayerHealth playerHealth;
    public AudioSource audioSource;

    [Header("Footsteps")]
    [Min(0f)] public float footstepVolume = 0.22f;
    [Min(0.05f)] public float walkStepInterval = 0.52f;
    [Min(0.05f)] public float sprintStepInterval = 0.36f;
    [Min(0f)] public float minFootstepSpeed = 0.35f;
    /// <summary>
    /// A mask of 0 is not used as is: DetectSurface falls back to the default raycast layers.
    /// </summary>
    public LayerMask groundMask = ~0;
    [Min(0.1f)] public float groundProbeDistance = 2.2f;
    public AudioClip[] grassFootstepClips;
    public AudioClip[] stoneFootstepClips;
    public string[] grassSurfaceKeywords = { "grass", "ground", "terrain", "moss", "dirt", "sand" };
    /// <summary>
    /// Matched case-insensitively as substrings of the hit collider's name, tag, layer name and
    /// physics material name; any surface that matches none of these is treated as grass.
    /// </summary>
    public string[] stoneSurfaceKeywords = { "stone", "rock", "gravel", "brick", "castle", "road", "floor", "cube" };

    [Header("Player Action Clips")]
    public AudioClip[] damageClips;
    public AudioClip[] deathClips;
    public AudioClip[] jumpClips;
    public AudioClip[] landClips;
    public AudioClip[] attackClips;
    public AudioClip[] beamClips;
    public AudioClip[] lootPickupClips;
    public AudioClip[] healClips;
    public AudioClip[] interactClips;
    public AudioClip[] pickupClips;
    public AudioClip[] placeClips;
    public AudioClip[] dropClips;

    [Header("Volumes")]
    [Range(0f, 1f)] public float damageVolume = 0.72f;
    [Range(0f, 1f)] public float deathVolume = 0.82f;
    [Range(0f, 1f)] public float jumpVolume = 0.5f;
    [Range(0f, 1f)] public float landVolume = 0.48f;
    [Range(0f, 1f)] public float attackVolume = 0.42f;
    [Range(0f, 1f)] public float beamVolume = 0.68f;
    [Range(0f, 1f)] public float lootPickupVolume = 0.54f;
    [Range(0f, 1f)] public float healVolume = 0.56f;
    [Range(0f, 1f)] public float interactVolume = 0.42f;
    [Range(0f, 1f)] public float objectVolume = 0.48f;

    [Header("Pitch")]
    public Vector2 pitchRange = new Vector2(0.92f, 1.08f);

    /// <summary>
    /// Time.time after which the next footstep may play; it starts at 0, so the first step can play
    /// at once.
    /// </summary>
    private float nextFootstepTime;
    /// <summary>
    /// Grounded state from the previous frame; it starts false, so the first Update with a grounded
    /// controller also plays a land clip.
    /// </summary>
    private bool wasGrounded;

    private enum FootstepSurface
    {
        Grass,
        Stone
    }

    private void Awake()
    {
        // References are resolved before subscribing so that playerHealth exists; Subscribe also
        // resolves them itself because OnEnable can run before Awake finishes.
        ResolveReferences();
        LoadDefaultFootsteps();
        EnsureDefaultActionClips();
        Subscribe();
    }

    private void OnEnable()
    {
        // Awake and OnEnable both subscribe on the first enable; Subscribe removes handlers before
        // adding them, so they are never attached twice.
        Subscribe();
    }

    private void OnDisable()
    {
        Unsubscribe();
    }

    private void Update()
    {
        // Runs every frame so that components added after Awake are picked up, and so that the
        // AudioSource settings are forced again.
        ResolveReferences();
        UpdateFootsteps();
        UpdateLandingState();
    }

    public void PlayJump()
    {
        PlayRandom(jumpClips, jumpVolume);
    }

    public void PlayAttack()
    {
        PlayRandom(attackClips, attackVolume);
    }

    public void PlayBeam()
    {
        PlayRandom(beamClips, beamVolume);
    }

    public void PlayLootPickup(LootOrbType type)
    {
        // Health orbs use the heal clips and heal volume; every other orb type uses the generic
        // loot pickup clips.
        PlayRandom(type == LootOrbType.Health ? healClips : lootPickupClips, type == LootOrbType.Health ? healVolume : lootPickupVolume);
    }

    public void PlayInteract()
    {
        PlayRandom(interactClips, interactVolume);
    }

    public void PlayPickup()
    {
        PlayRandom(pickupClips, objectVolume);
    }

    public void PlayPlace()
    {
        PlayRandom(placeClips, objectVolume);
    }

    public void PlayDrop()
    {
        PlayRandom(dropClips, objectVolume);
    }

    private void UpdateFootsteps()
    {
        // No footsteps play while airborne or sliding, and nextFootstepTime keeps its value, so
        // walking again after a jump steps immediately once that time has passed.
        if (controller == null || !controller.IsGrounded || controller.IsSliding)
        {
            return;
        }

        if (controller.PlanarSpeed < minFootstepSpeed || Time.time < nextFootstepTime)
        {
            return;
        }

        AudioClip[] clips = DetectSurface() == FootstepSurface.Stone ? stoneFootstepClips : grassFootstepClips;
        PlayRandom(clips, footstepVolume);
        float speedT = controller.NormalizedMoveSpeed;
        // Mathf.Lerp clamps the factor to 0..1, so the interval stays between the walk and sprint
        // values; with the defaults and a speed factor of 0.5 it is 0.44 s, and crouching
        // stretches it to 0.55 s.
        float interval = Mathf.Lerp(walkStepInterval, sprintStepInterval, speedT);
        if (controller.IsCrouching)
        {
            interval *= 1.25f;
        }
        nextFootstepTime = Time.time + interval;
    }

    private void UpdateLandingState()
    {
        if (controller == null)
        {
            return;
        }

        // A landing is a change from not grounded last frame to grounded this frame. This needs
        // UpdateLandingState to run every frame after UpdateFootsteps.
        if (!wasGrounded && controller.IsGrounded)
        {
            PlayRandom(landClips, landVolume);
        }

        wasGrounded = controller.IsGrounded;
    }

    private FootstepSurface DetectSurface()
    {
        int mask = groundMask.value != 0 ? groundMask.value : Physics.DefaultRaycastLayers;
        // The ray starts 0.35 m above the pivot so it begins above the ground the player stands
        // on; trigger colliders are ignored, and a miss counts as grass.
        if (!Physics.Raycast(transform.position + Vector3.up * 0.35f, Vector3.down, out RaycastHit hit, groundProbeDistance, mask, QueryTriggerInteraction.Ignore))
        {
            return FootstepSurface.Grass;
        }

        string label = string.Empty;
        Collider col = hit.collider;
        if (col != null)
        {
            // The label joins several identifying strings so a keyword in any of them matches; for
            // example a collider on a layer named "Castle" counts as stone whatever its own name
            // is.
            label = col.name + " " + col.tag + " " + LayerMask.LayerToName(col.gameObject.layer);
            if (col.sharedMaterial != null)
            {
                label += " " + col.sharedMaterial.name;
            }
        }

        if (ContainsAny(label, stoneSurfaceKeywords))
        {
            return FootstepSurface.Stone;
        }

        return FootstepSurface.Grass;
    }

    private void OnDamaged(PlayerHealth health, int amount)
    {
        // Zero or negative damage amounts are ignored, so the hurt sound only plays for real
        // damage.
        if (amount > 0)
        {
            PlayRandom(damageClips, damageVolume);
        }
    }

    private void OnDied(PlayerHealth health)
    {
        PlayRandom(deathClips, deathVolume);
    }

    private void ResolveReferences()
    {
        if (controller == null)
        {
            controller = GetComponent<TamplierThirdPersonController>();
        }

        if (playerHealth == null)
        {
            playerHealth = GetComponent<PlayerHealth>();
        }

        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        if (audioSource == null)
        {
            // If no AudioSource exists, one is added so PlayRandom always has a source to play
            // through.
            audioSource = gameObject.AddComponent<AudioSource>();
        }

        audioSource.playOnAwake = false;
        audioSource.loop = false;
        // spatialBlend 0 makes the source fully 2D, so volume does not depend on where the
        // listener is.
        audioSource.spatialBlend = 0f;
    }

    private void Subscribe()
    {
        ResolveReferences();
        if (playerHealth == null)
        {
            return;
        }

        // Removing a handler before adding it makes repeated calls idempotent; removing a handler
        // that is not attached does nothing.
        playerHealth.Damaged -= OnDamaged;
        playerHealth.Damaged += OnDamaged;
        playerHealth.Died -= OnDied;
        playerHealth.Died += OnDied;
    }

    private void Unsubscribe()
    {
        if (playerHealth == null)
        {
            return;
        }

        playerHealth.Damaged -= OnDamaged;
        playerHealth.Died -= OnDied;
    }

    private void LoadDefaultFootsteps()
    {
        if (grassFootstepClips == null || grassFootstepClips.Length == 0)
        {
            // Only an empty or missing array is replaced; clips assigned in the inspector are
            // kept. Clips whose names do not contain the keyword are dropped, and an empty result
            // leaves footsteps silent on that surface.
            grassFootstepClips = Resources.LoadAll<AudioClip>("Audio/Footsteps").FilterByName("Grass");
        }

        if (stoneFootstepClips == null || stoneFootstepClips.Length == 0)
        {
            stoneFootstepClips = Resources.LoadAll<AudioClip>("Audio/Footsteps").FilterByName("Stone");
        }
    }

    private void PlayRandom(AudioClip[] clips, float volume)
    {
        // A volume of zero or less silences that action without touching the clip lists.
        if (clips == null || clips.Length == 0 || audioSource == null || volume <= 0f)
        {
            return;
        }

        // The integer Random.Range excludes its upper bound, so the index is always valid; a null
        // entry picked here skips this one play.
        AudioClip clip = clips[Random.Range(0, clips.Length)];
        if (clip == null)
        {
            return;
        }

        // Pitch is set on the shared source and stays until the next call changes it; PlayOneShot
        // uses it for this clip.
        audioSource.pitch = Random.Range(Mathf.Min(pitchRange.x, pitchRange.y), Mathf.Max(pitchRange.x, pitchRange.y));
        audioSource.PlayOneShot(clip, volume);
    }

    private void EnsureDefaultActionClips()
    {
        // Each generator call builds its clip here, but EnsureClips keeps it only when the
        // existing list is null or empty.
        damageClips = EnsureClips(damageClips, CreateNoiseThud("Generated_Player_Damage", 0.18f, 64f, 0.75f));
        deathClips = EnsureClips(deathClips, CreateSweep("Generated_Player_Death", 1.15f, 140f, 38f, 0.7f));
        jumpClips = EnsureClips(jumpClips, CreateNoiseThud("Generated_Player_Jump", 0.12f, 180f, 0.22f));
        landClips = EnsureClips(landClips, CreateNoiseThud("Generated_Player_Land", 0.16f, 72f, 0.42f));
        attackClips = EnsureClips(attackClips, CreateSwipe("Generated_Player_Attack", 0.17f, 0.36f));
        beamClips = EnsureClips(beamClips, CreateBeam("Generated_Player_Beam", 0.34f, 0.58f));
        lootPickupClips = EnsureClips(lootPickupClips, CreateChime("Generated_Loot_Pickup", 0.34f, 660f, 0.46f));
        healClips = EnsureClips(healClips, CreateChime("Generated_Heal", 0.42f, 520f, 0.5f));
        interactClips = EnsureClips(interactClips, CreateClick("Generated_Interact", 0.08f, 0.32f));
        pickupClips = EnsureClips(pickupClips, CreateNoiseThud("Generated_Object_Pickup", 0.12f, 96f, 0.32f));
        placeClips = EnsureClips(placeClips, CreateNoiseThud("Generated_Object_Place", 0.14f, 86f, 0.42f));
        dropClips = EnsureClips(dropClips, CreateNoiseThud("Generated_Object_Drop", 0.16f, 74f, 0.5f));
    }

    private static AudioClip[] EnsureClips(AudioClip[] clips, AudioClip fallback)
    {
        if (clips != null && clips.Length > 0)
        {
            return clips;
        }

        // A generated fallback replaces the empty list with a one-element array.
        return fallback != null ? new[] { fallback } : clips;
    }

    private static AudioClip CreateNoiseThud(string name, float duration, float frequency, float gain)
    {
        return CreateClip(name, duration, (time, progress, noise) =>
        {
            // Exponential decay multiplied by a linear fade, so the thud dies away quickly and
            // reaches exactly zero on the last sample.
            float envelope = Mathf.Exp(-time * 18f) * (1f - progress);
            return Mathf.Clamp((Mathf.Sin(2f * Mathf.PI * frequency * time) * 0.62f + noise * 0.34f) * envelope * gain, -1f, 1f);
        });
    }

    private static AudioClip CreateSweep(string name, float duration, float startFrequency, float endFrequency, float gain)
    {
        return CreateClip(name, duration, (time, progress, noise) =>
        {
            float frequency = Mathf.Lerp(startFrequency, endFrequency, progress);
            // A half-sine envelope starts and ends at zero, so the clip has no click at either
            // end.
            float env = Mathf.Sin(progress * Mathf.PI);
            return Mathf.Clamp((Mathf.Sin(2f * Mathf.PI * frequency * time) * 0.72f + noise * 0.08f) * env * gain, -1f, 1f);
        });
    }

    private static AudioClip CreateSwipe(string name, float duration, float gain)
    {
        return CreateClip(name, duration, (time, progress, noise) =>
        {
            float env = Mathf.Sin(progress * Mathf.PI);
            // The noise level falls linearly to 10% over the clip, under the half-sine envelope.
            return Mathf.Clamp(noise * Mathf.Lerp(1f, 0.1f, progress) * env * gain, -1f, 1f);
        });
    }

    private static AudioClip CreateBeam(string name, float duration, float gain)
    {
        return CreateClip(name, duration, (time, progress, noise) =>
        {
            float env = Mathf.Sin(progress * Mathf.PI);
            // The main tone rises linearly from 260 Hz to 980 Hz over the clip, with a fixed 1300
            // Hz tone mixed in.
            float freq = 260f + 720f * progress;
            return Mathf.Clamp((Mathf.Sin(2f * Mathf.PI * freq * time) * 0.44f + Mathf.Sin(2f * Mathf.PI * 1300f * time) * 0.16f + noise * 0.16f) * env * gain, -1f, 1f);
        });
    }

    private static AudioClip CreateChime(string name, float duration, float frequency, float gain)
    {
        return CreateClip(name, duration, (time, progress, noise) =>
        {
            float env = Mathf.Exp(-time * 5f);
            // A second tone at 1.5 times the base frequency is mixed in at half the level; for the
            // 660 Hz loot chime that tone is at 990 Hz.
            return Mathf.Clamp((Mathf.Sin(2f * Mathf.PI * frequency * time) * 0.5f + Mathf.Sin(2f * Mathf.PI * frequency * 1.5f * time) * 0.25f) * env * gain, -1f, 1f);
        });
    }

    private static AudioClip CreateClick(string name, float duration, float gain)
    {
        return CreateClip(name, duration, (time, progress, noise) =>
        {
            float env = Mathf.Exp(-time * 54f) * (1f - progress);
            // 2360·π·t is a 1180 Hz sine, written without the usual 2·frequency factor.
            return Mathf.Clamp((Mathf.Sin(2360f * Mathf.PI * time) * 0.35f + noise * 0.2f) * env * gain, -1f, 1f);
        });
    }

    /// <summary>
    /// Receives time in seconds from the clip start, progress from 0 at the first sample to 1 at
    /// the last, and a noise value in the range -1 to 1.
    /// </summary>
    private delegate float SampleGenerator(float time, float progress, float noise);

    private static AudioClip CreateClip(string name, float duration, SampleGenerator generator)
    {
        int sampleRate = 44100;
        // At least one sample is produced even for a zero duration; 0.34 s at 44100 Hz gives about
        // 14,994 samples.
        int sampleCount = Mathf.Max(1, Mathf.CeilToInt(sampleRate * duration));
        float[] data = new float[sampleCount];
        // The seed is fixed, so every generated clip gets the same noise sequence, and clips are
        // identical from run to run.
        uint seed = 0x1234ABCDu;
        for (int i = 0; i < sampleCount; i++)
        {
            float time = i / (float)sampleRate;
            float progress = sampleCount > 1 ? i / (float)(sampleCount - 1) : 1f;
            // Xorshift steps using shift amounts 13, 17 and 5; the unsigned type makes the shifts
            // logical and lets overflow wrap.
            seed ^= seed << 13;
            seed ^= seed >> 17;
            seed ^= seed << 5;
            // The low 16 bits are mapped to the range -1 to 1: 0 gives -1, 65535 gives 1.
            float noise = ((seed & 0xffff) / 32767.5f) - 1f;
            data[i] = generator(time, progress, noise);
        }

        // Creates a mono clip that is not streamed, so SetData can fill all of the samples at
        // once.
        AudioClip clip = AudioClip.Create(name, sampleCount, 1, sampleRate, false);
        clip.SetData(data, 0);
        return clip;
    }

    private static bool ContainsAny(string text, string[] keywords)
    {
        if (string.IsNullOrEmpty(text) || keywords == null)
        {
            return false;
        }

        string lower = text.ToLowerInvariant();
        for (int i = 0; i < keywords.Length; i++)
        {
            string key = keywords[i];
            // Blank keywords are skipped; otherwise an empty keyword would match any label.
            if (!string.IsNullOrWhiteSpace(key) && lower.Contains(key.ToLowerInvariant()))
            {
                return true;
            }
        }
        return false;
    }
}

public static class AudioClipArrayExtensions
{
    /// <summary>
    /// Returns, in their original order, the clips whose names contain the keyword, ignoring case;
    /// null entries are skipped. A null or empty input is returned as it is.
    /// </summary>
    public static AudioClip[] FilterByName(this AudioClip[] clips, string keyword)
    {
        if (clips == null || clips.Length == 0)
        {
            return clips;
        }

        // The first pass counts the matches so the result array can be allocated at exactly the
        // right size; the second pass fills it.
        int count = 0;
        for (int i = 0; i < clips.Length; i++)
        {
            if (clips[i] != null && clips[i].name.ToLowerInvariant().Contains(keyword.ToLowerInvariant()))
            {
                count++;
            }
        }

        AudioClip[] filtered = new AudioClip[count];
        int index = 0;
        for (int j = 0; j < clips.Length; j++)
        {
            if (clips[j] != null && clips[j].name.ToLowerInvariant().Contains(keyword.ToLowerInvariant()))
            {
                filtered[index++] = clips[j];
            }
        }
        return filtered;
    }
}
