/*
 * Drives a hostile creature that finds the player, turns toward them, walks along the ground until
 * within attack range, then on a cooldown either fires a DarkCreatureProjectile or damages
 * PlayerHealth directly. Awake fills in anything left unassigned (player references, ground mask,
 * a collider, a placeholder capsule and an audio source), and Update re-resolves references each
 * frame. TakeHit counts down remainingHits. Die sets isDead, curses the player, raises Died and
 * then onDeath, and destroys the object. The generated attack audio is cached in a static clip
 * shared by all instances.
 */
using UnityEngine;
using UnityEngine.Events;

// Stalks the player, casts a dark ranged projectile, survives a fixed number of hits, and on death
// curses the player. Built from placeholder geometry until a model is assigned.
[DisallowMultipleComponent]
public sealed class DarkCreature : MonoBehaviour
{
    [Header("Movement")]
    [Min(0f)]
    public float moveSpeed = 2.35f;
    [Min(0f)]
    public float rotationSharpness = 12f;
    [Min(0.2f)]
    public float attackRange = 5f;
    [Min(0f)]
    public float stopDistance = 3.2f;

    [Header("Attack")]
    [Min(1f)]
    public int attackDamage = 5;
    [Min(0.1f)]
    public float attackCooldown = 1.45f;
    public bool useRangedAttack = true;
    [Min(0.1f)]
    public float projectileSpeed = 7.5f;
    [Min(0.02f)]
    public float projectileRadius = 0.22f;
    [Min(0.1f)]
    public float projectileLifetime = 5f;
    [Min(0f)]
    public float projectileSpawnHeight = 1.35f;
    [Min(0f)]
    public float projectileForwardOffset = 0.42f;
    [Min(0f)]
    public float projectileTargetHeight = 1.05f;
    /// <summary>
    /// ~0 sets every bit, so by default the projectile sweep tests all layers.
    /// </summary>
    public LayerMask projectileHitMask = ~0;
    public Color projectileColor = new Color(0.045f, 0.005f, 0.075f, 1f);

    [Header("Sound")]
    public AudioSource audioSource;
    public AudioClip attackClip;
    [Range(0f, 1f)]
    public float attackVolume = 0.45f;

    [Header("Health")]
    [Min(1f)]
    public int hitsToKill = 2;
    /// <summary>
    /// Passed to PlayerCurse.AddCurse in Die; zero skips the curse.
    /// </summary>
    [Min(0f)]
    public int curseOnDeath = 5;

    [Header("Target")]
    public Transform player;
    public PlayerHealth playerHealth;
    public PlayerCurse playerCurse;

    [Header("Ranged Attack")]
    public DarkCreatureProjectile projectilePrefab;

    [Header("Grounding")]
    public LayerMask groundMask;
    [Min(0.5f)]
    public float groundProbeHeight = 8f;
    [Min(0.5f)]
    public float groundProbeDepth = 18f;
    [Min(0f)]
    public float heightAboveGround = 0.02f;

    [Header("Placeholder")]
    public bool autoCreatePlaceholderVisual = true;
    public Color placeholderColor = new Color(0.055f, 0.045f, 0.075f, 1f);

    [Header("Events")]
    public UnityEvent onHit;
    public UnityEvent onDeath;
    public UnityEvent onAttack;

    /// <summary>
    /// Counts down from hitsToKill in TakeHit; the creature dies once it reaches zero or below.
    /// </summary>
    private int remainingHits;
    /// <summary>
    /// Time.time after which TryAttack may fire again; it starts at 0, so the first attack in range
    /// happens at once.
    /// </summary>
    private float nextAttackTime;
    private Collider ownCollider;
    private Material placeholderMaterial;
    private bool isDead;
    /// <summary>
    /// Static so the synthesized clip is built once and reused by every creature that lacks an
    /// attackClip.
    /// </summary>
    private static AudioClip generatedAttackClip;
    /// <summary>
    /// Preallocated buffer for RaycastNonAlloc in ProjectToGround; at most 16 hits per probe are
    /// seen.
    /// </summary>
    private readonly RaycastHit[] groundHits = new RaycastHit[16];

    public event System.Action<DarkCreature> Died;

    private void Awake()
    {
        // Clamped so a hitsToKill of zero set from code still needs one hit.
        remainingHits = Mathf.Max(1, hitsToKill);
        ResolveReferences();
        ResolveDefaultMasks();
        // EnsureCollider runs before EnsurePlaceholderVisual, so the body collider is found or
        // added before the placeholder primitive exists.
        EnsureCollider();
        EnsurePlaceholderVisual();
        EnsureAudioSource();
    }

    private void OnDestroy()
    {
        if (placeholderMaterial != null)
        {
            // The placeholder material is created at runtime and does not go away with the
            // GameObject, so it is released here.
            Destroy(placeholderMaterial);
        }
    }

    private void Update()
    {
        // Runs every frame so a player that appears after Awake is picked up; while the player or
        // its health is missing, or the player is dead, the creature stands still.
        ResolveReferences();
        if (player == null || playerHealth == null || playerHealth.IsDead)
        {
            return;
        }

        var toPlayer = player.position - transform.position;
        // Flattened to the horizontal plane, so facing and distance ignore height; a player 3 m
        // above and 4 m away horizontally counts as 4 m.
        toPlayer.y = 0f;
        var distance = toPlayer.magnitude;
        // Skips turning when nearly on top of the player, where the normalized direction would be
        // unstable.
        if (distance > 0.05f)
        {
            FaceDirection(toPlayer.normalized, Time.deltaTime);
        }

        // Within attackRange the creature stays put and only attacks; it walks only when farther
        // away.
        if (distance <= attackRange)
        {
            TryAttack();
            return;
        }

        MoveTowardPlayer(toPlayer, distance, Time.deltaTime);
    }

    /// <summary>
    /// Each call removes at least one hit: with hitsToKill 2, two calls of TakeHit() kill, and so
    /// does one TakeHit(5), since 2 - 5 = -3. Calls after death are ignored.
    /// </summary>
    public void TakeHit(int damage = 1)
    {
        if (isDead || remainingHits <= 0)
        {
            return;
        }

        remainingHits -= Mathf.Max(1, damage);
        // onHit fires on the killing blow too, before Die.
        onHit?.Invoke();
        if (remainingHits <= 0)
        {
            Die();
        }
    }

    private void MoveTowardPlayer(Vector3 toPlayer, float distance, float deltaTime)
    {
        // Only reached when distance exceeds attackRange, so stopDistance halts movement only if
        // it is set above attackRange.
        if (distance <= stopDistance || moveSpeed <= 0f)
        {
            return;
        }

        var direction = toPlayer.normalized;
        var next = transform.position + direction * (moveSpeed * deltaTime);
        // The step is taken horizontally, then snapped to the ground beneath the new point.
        next = ProjectToGround(next);
        transform.position = next;
    }

    private void TryAttack()
    {
        if (isDead)
        {
            return;
        }

        if (Time.time < nextAttackTime)
        {
            return;
        }

        // The cooldown is armed before firing, so attacks are spaced by attackCooldown, e.g. 1.45
        // s.
        nextAttackTime = Time.time + attackCooldown;
        if (useRangedAttack)
        {
            ShootProjectile();
        }
        else
        {
            playerHealth.Damage(attackDamage);
        }
        PlayAttackSound();
        onAttack?.Invoke();
    }

    private void ShootProjectile()
    {
        // The spawn point sits projectileSpawnHeight above the pivot and projectileForwardOffset
        // ahead, e.g. 1.35 m up and 0.42 m forward.
        var spawnPosition = transform.position
            + Vector3.up * projectileSpawnHeight
            + transform.forward * projectileForwardOffset;
        // Aims projectileTargetHeight above the player's pivot; with no player it fires straight
        // ahead.
        var targetPoint = player != null
            ? player.position + Vector3.up * projectileTargetHeight
            : spawnPosition + transform.forward;
        var direction = targetPoint - spawnPosition;
        // Guards LookRotation and normalization when the spawn and target points coincide.
        if (direction.sqrMagnitude <= 0.0001f)
        {
            direction = transform.forward;
        }

        DarkCreatureProjectile projectile;
        if (projectilePrefab != null)
        {
            projectile = Instantiate(projectilePrefab, spawnPosition, Quaternion.LookRotation(direction.normalized, Vector3.up));
        }
        else
        {
            var projectileObject = new GameObject("DarkCreature_Projectile");
            projectileObject.transform.position = spawnPosition;
            projectileObject.transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
            projectile = projectileObject.AddComponent<DarkCreatureProjectile>();
        }

        // Configure must come before Launch, because Launch computes velocity from the speed set
        // here and restarts the lifetime.
        projectile.Configure(
            projectileSpeed,
            attackDamage,
            projectileRadius,
            projectileLifetime,
            projectileHitMask,
            projectileColor);
        // Passing this transform lets the projectile ignore the creature's own colliders.
        projectile.Launch(direction, transform, playerHealth);
    }

    private void Die()
    {
        if (isDead)
        {
            return;
        }

        // Set first so that TakeHit or TryAttack calls made by event handlers do nothing.
        isDead = true;
        if (playerCurse != null && curseOnDeath > 0)
        {
            playerCurse.AddCurse(curseOnDeath);
        }

        // Destroy is deferred to the end of the frame, so Died listeners such as
        // DarkCreatureLootDropper still read a valid transform.
        Died?.Invoke(this);
        onDeath?.Invoke();
        Destroy(gameObject);
    }

    private void FaceDirection(Vector3 direction, float deltaTime)
    {
        var targetRotation = Quaternion.LookRotation(direction, Vector3.up);
        // Frame-rate independent smoothing: at rotationSharpness 12 and 60 fps, blend = 1 - e^-0.2
        // ≈ 0.18 of the remaining turn per frame.
        var blend = 1f - Mathf.Exp(-rotationSharpness * deltaTime);
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, blend);
    }

    private Vector3 ProjectToGround(Vector3 point)
    {
        // A zero mask falls back to the default raycast layers, matching ResolveDefaultMasks.
        var mask = groundMask.value != 0 ? groundMask.value : Physics.DefaultRaycastLayers;
        // The ray starts groundProbeHeight above the point and runs groundProbeHeight +
        // groundProbeDepth, e.g. 8 + 18 = 26 m, covering 8 m above to 18 m below.
        var rayStart = point + Vector3.up * groundProbeHeight;
        var rayDistance = groundProbeHeight + groundProbeDepth;
        var hitCount = Physics.RaycastNonAlloc(
            rayStart,
            Vector3.down,
            groundHits,
            rayDistance,
            mask,
            QueryTriggerInteraction.Ignore);

        var bestDistance = float.PositiveInfinity;
        var bestHit = new RaycastHit();
        // Hits are not sorted, so the nearest valid one is picked by distance, and the creature's
        // own colliders are skipped.
        for (var i = 0; i < hitCount; i++)
        {
            var candidate = groundHits[i];
            // Clearing each slot drops the collider references held in the shared buffer.
            groundHits[i] = default;
            if (candidate.collider == null || candidate.transform == transform || candidate.transform.IsChildOf(transform))
            {
                continue;
            }

            if (candidate.distance < bestDistance)
            {
                bestDistance = candidate.distance;
                bestHit = candidate;
            }
        }

        if (bestHit.collider != null)
        {
            return bestHit.point + Vector3.up * heightAboveGround;
        }

        // With no ground found, the point comes back unchanged and movement continues without
        // snapping.
        return point;
    }

    private void ResolveReferences()
    {
        if (player == null)
        {
            // Falls back to the first TamplierThirdPersonController found in the scene.
            var tamplier = Object.FindAnyObjectByType<TamplierThirdPersonController>();
            if (tamplier != null)
            {
                player = tamplier.transform;
            }
        }

        // Health and curse are read from the player's own object only.
        if (playerHealth == null && player != null)
        {
            playerHealth = player.GetComponent<PlayerHealth>();
        }
        if (playerCurse == null && player != null)
        {
            playerCurse = player.GetComponent<PlayerCurse>();
        }
    }

    private void ResolveDefaultMasks()
    {
        if (groundMask.value != 0)
        {
            return;
        }

        var mask = LayerMask.GetMask("Ground");
        // Layer "Ground" is used if it exists, otherwise the default raycast layers, so the mask
        // is never left at zero.
        groundMask = mask != 0 ? mask : Physics.DefaultRaycastLayers;
    }

    private void EnsureCollider()
    {
        // Includes colliders on this object and its children; a capsule is added only if none
        // exist.
        ownCollider = GetComponentInChildren<Collider>();
        if (ownCollider != null)
        {
            return;
        }

        // 1.8 m tall with its center at 0.9, so its bottom sits at the pivot.
        var capsule = gameObject.AddComponent<CapsuleCollider>();
        capsule.height = 1.8f;
        capsule.radius = 0.38f;
        capsule.center = new Vector3(0f, 0.9f, 0f);
        ownCollider = capsule;
    }

    private void EnsurePlaceholderVisual()
    {
        // Any existing renderer, such as an assigned model, suppresses the placeholder.
        if (!autoCreatePlaceholderVisual || GetComponentInChildren<Renderer>() != null)
        {
            return;
        }

        var visual = GameObject.CreatePrimitive(PrimitiveType.Capsule);
        visual.name = "DarkCreature_Placeholder";
        visual.transform.SetParent(transform, false);
        // The capsule primitive is 2 m tall with radius 0.5, so this scale gives 1.8 m by 0.35 m,
        // and the 0.9 offset puts its base at the pivot.
        visual.transform.localPosition = new Vector3(0f, 0.9f, 0f);
        visual.transform.localScale = new Vector3(0.7f, 0.9f, 0.7f);

        var visualCollider = visual.GetComponent<Collider>();
        if (visualCollider != null)
        {
            // The primitive's collider is removed so it adds nothing to the body collider from
            // EnsureCollider.
            Destroy(visualCollider);
        }

        var renderer = visual.GetComponent<Renderer>();
        if (renderer != null)
        {
            // Kept in placeholderMaterial so OnDestroy can free it.
            renderer.sharedMaterial = placeholderMaterial = CreateRuntimeMaterial(placeholderColor);
        }
    }

    private void EnsureAudioSource()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }

        audioSource.playOnAwake = false;
        audioSource.loop = false;
        audioSource.spatialBlend = 1f;
    }

    private void PlayAttackSound()
    {
        // A missing attackClip is replaced by the shared generated clip, and the assignment
        // persists, so later attacks skip this branch.
        if (attackClip == null || audioSource == null)
        {
            if (audioSource == null)
            {
                return;
            }

            if (generatedAttackClip == null)
            {
                generatedAttackClip = CreateGeneratedDarkCastClip();
            }

            attackClip = generatedAttackClip;
        }

        // Pitch varies by up to 8% either way, so repeated casts differ slightly.
        audioSource.pitch = Random.Range(0.92f, 1.08f);
        audioSource.PlayOneShot(attackClip, attackVolume);
    }

    private static AudioClip CreateGeneratedDarkCastClip()
    {
        const int sampleRate = 44100;
        // 0.42 s at 44.1 kHz, about 18,522 mono samples.
        var sampleCount = Mathf.CeilToInt(sampleRate * 0.42f);
        var samples = new float[sampleCount];
        var seed = 0x8badf00du;
        for (var i = 0; i < sampleCount; i++)
        {
            var time = i / (float)sampleRate;
            // Runs from 0 to 1 across the clip; dividing by sampleCount - 1 makes the last sample
            // exactly 1.
            var normalized = i / (float)(sampleCount - 1);
            // Xorshift step for the noise; the fixed seed makes every generated clip identical.
            seed ^= seed << 13;
            seed ^= seed >> 17;
            seed ^= seed << 5;
            // The low 16 bits (0..65535) are mapped to about -1..1.
            var noise = ((seed & 0xffff) / 32767.5f) - 1f;
            // Half-sine envelope: it rises from silence to full at the midpoint and falls back.
            var envelope = Mathf.Sin(normalized * Mathf.PI);
            // Pitch sweeps down from 96 Hz to 38 Hz over the clip.
            var frequency = Mathf.Lerp(96f, 38f, normalized);
            var tone = Mathf.Sin(2f * Mathf.PI * frequency * time) * 0.48f;
            samples[i] = Mathf.Clamp((tone + noise * 0.12f) * envelope * 0.48f, -1f, 1f);
        }

        var clip = AudioClip.Create("Generated_Dark_Cast", sampleCount, 1, sampleRate, false);
        clip.SetData(samples, 0);
        return clip;
    }

    private static Material CreateRuntimeMaterial(Color color)
    {
        // URP Lit is preferred, with Standard as the fallback.
        var shader = Shader.Find("Universal Render Pipeline/Lit");
        if (shader == null)
        {
            shader = Shader.Find("Standard");
        }

        var material = new Material(shader)
        {
            name = "DarkCreature_Runtime_Material"
        };
        // The colour is written to whichever of _BaseColor and _Color the shader has.
        if (material.HasProperty("_BaseColor"))
        {
            material.SetColor("_BaseColor", color);
        }

        if (material.HasProperty("_Color"))
        {
            material.SetColor("_Color", color);
        }

        return material;
    }
}
