/*
 * Moves a spherical projectile in a straight line and sweeps a sphere cast over each frame's step,
 * so a fast shot is checked along its whole path. It is destroyed on the first hit that isn't
 * ignored, or when its lifetime runs out. The expected order is Awake, then Configure, then
 * Launch; until Launch it sits still while its lifetime still counts down. A hit damages a live
 * PlayerHealth on or above the struck collider and plays an impact sound there. It builds its own
 * sphere visual and runtime material when it has no renderer, and all instances share one
 * generated impact clip.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class DarkCreatureProjectile : MonoBehaviour
{
    [Header("Projectile")]
    [Min(0.1f)]
    public float speed = 7.5f;
    [Min(1f)]
    public int damage = 5;
    [Min(0.02f)]
    public float radius = 0.22f;
    [Min(0.1f)]
    public float lifeTime = 5f;
    /// <summary>
    /// ~0 sets every bit, so an unconfigured projectile sweeps against all layers.
    /// </summary>
    public LayerMask hitMask = ~0;
    public Color visualColor = new Color(0.04f, 0.01f, 0.07f, 1f);

    [Header("Sound")]
    public AudioSource audioSource;
    public AudioClip impactClip;
    [Range(0f, 1f)]
    public float impactVolume = 0.45f;

    /// <summary>
    /// Set only by Launch and zero until then.
    /// </summary>
    private Vector3 velocity;
    private Transform ownerRoot;
    private PlayerHealth targetHealth;
    /// <summary>
    /// Reset by Awake, Configure and Launch, so the lifetime counts from the last of these calls.
    /// </summary>
    private float destroyTime;
    private bool launched;
    private Material runtimeMaterial;
    private static AudioClip generatedImpactClip;

    private void Awake()
    {
        EnsureVisual();
        EnsureAudioSource();
        destroyTime = Time.time + lifeTime;
    }

    private void OnDestroy()
    {
        if (runtimeMaterial != null)
        {
            Destroy(runtimeMaterial);
        }
    }

    private void Update()
    {
        // The lifetime check comes before the launched check, so an unlaunched projectile is still
        // removed.
        if (Time.time >= destroyTime)
        {
            Destroy(gameObject);
            return;
        }

        if (!launched)
        {
            return;
        }

        MoveProjectile(Time.deltaTime);
    }

    public void Launch(Vector3 direction, Transform owner, PlayerHealth target)
    {
        ownerRoot = owner;
        targetHealth = target;
        // A near-zero direction falls back to forward; direction (0,0,3) with speed 7.5 gives
        // velocity (0,0,7.5).
        velocity = direction.sqrMagnitude > 0.0001f ? direction.normalized * speed : transform.forward * speed;
        launched = true;
        transform.rotation = Quaternion.LookRotation(velocity.normalized, Vector3.up);
        destroyTime = Time.time + lifeTime;
    }

    public void Configure(float projectileSpeed, int projectileDamage, float projectileRadius, float projectileLifeTime, LayerMask mask, Color color)
    {
        speed = projectileSpeed;
        damage = projectileDamage;
        radius = projectileRadius;
        lifeTime = projectileLifeTime;
        hitMask = mask;
        visualColor = color;
        destroyTime = Time.time + lifeTime;
        // Recreates the material, so the colour passed here replaces the one set in Awake.
        ApplyVisualColor();
    }

    private void MoveProjectile(float deltaTime)
    {
        var start = transform.position;
        var step = velocity * deltaTime;
        var distance = step.magnitude;
        // Skips the cast for a tiny step, e.g. zero deltaTime.
        if (distance <= 0.0001f)
        {
            return;
        }

        // The sweep covers exactly this frame's step, e.g. 7.5 m/s at 60 fps is 0.125 m, at the
        // projectile's radius.
        if (Physics.SphereCast(start, radius, step.normalized, out var hit, distance, hitMask, QueryTriggerInteraction.Ignore))
        {
            if (IsIgnoredCollider(hit.collider))
            {
                // A hit on the owner or on a dead target lets the projectile take its full step.
                transform.position = start + step;
                return;
            }

            // Any other hit ends the projectile, but only a live PlayerHealth on the collider or a
            // parent takes damage.
            var health = hit.collider.GetComponentInParent<PlayerHealth>();
            if (health != null && !health.IsDead)
            {
                health.Damage(damage);
            }
            PlayImpact();
            Destroy(gameObject);
            return;
        }

        transform.position = start + step;
    }

    private bool IsIgnoredCollider(Collider hit)
    {
        if (hit == null)
        {
            return true;
        }

        // IsChildOf is true for the transform itself, so the owner root and all of its children
        // are ignored.
        if (ownerRoot != null && hit.transform.IsChildOf(ownerRoot))
        {
            return true;
        }

        // The target is ignored only once it is dead.
        return targetHealth != null && hit.transform.IsChildOf(targetHealth.transform) && targetHealth.IsDead;
    }

    private void EnsureVisual()
    {
        // An existing renderer, such as one from a prefab, is kept and only recoloured.
        if (GetComponentInChildren<Renderer>() != null)
        {
            ApplyVisualColor();
            return;
        }

        var visual = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        visual.name = "DarkProjectile_Visual";
        visual.transform.SetParent(transform, false);
        // The sphere primitive has a diameter of 1, so scaling by radius * 2 matches the cast
        // radius; 0.22 gives 0.44.
        visual.transform.localScale = Vector3.one * (radius * 2f);
        var collider = visual.GetComponent<Collider>();
        if (collider != null)
        {
            // Removed so the projectile carries no collider of its own.
            Destroy(collider);
        }

        ApplyVisualColor();
    }

    private void ApplyVisualColor()
    {
        // The true argument includes inactive renderers.
        var renderers = GetComponentsInChildren<Renderer>(true);
        // A new material is made on every call, including once in Awake and again in Configure, so
        // the one it replaces is destroyed.
        if (runtimeMaterial != null)
        {
            Destroy(runtimeMaterial);
        }

        runtimeMaterial = CreateRuntimeMaterial(visualColor);
        for (var i = 0; i < renderers.Length; i++)
        {
            if (renderers[i] != null)
            {
                renderers[i].sharedMaterial = runtimeMaterial;
            }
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

    private void PlayImpact()
    {
        if (impactClip == null)
        {
            if (generatedImpactClip == null)
            {
                generatedImpactClip = CreateGeneratedImpactClip();
            }

            impactClip = generatedImpactClip;
        }

        if (impactClip != null && audioSource != null)
        {
            // audioSource only gates this call; PlayClipAtPoint plays through a temporary source
            // at this position, so the sound outlasts the Destroy that follows.
            AudioSource.PlayClipAtPoint(impactClip, transform.position, impactVolume);
        }
    }

    private static AudioClip CreateGeneratedImpactClip()
    {
        const int sampleRate = 44100;
        // 0.22 s at 44.1 kHz, about 9,702 mono samples.
        var sampleCount = Mathf.CeilToInt(sampleRate * 0.22f);
        var samples = new float[sampleCount];
        var seed = 0x0ddc0ffeu;
        for (var i = 0; i < sampleCount; i++)
        {
            var time = i / (float)sampleRate;
            var normalized = i / (float)(sampleCount - 1);
            seed ^= seed << 13;
            seed ^= seed >> 17;
            seed ^= seed << 5;
            var noise = ((seed & 0xffff) / 32767.5f) - 1f;
            // Exponential decay times a linear fade: at 0.05 s, exp(-1) ≈ 0.37, and the last
            // sample reaches zero.
            var envelope = Mathf.Exp(-time * 20f) * (1f - normalized);
            // A fixed 72 Hz tone sits under the noise burst.
            var tone = Mathf.Sin(2f * Mathf.PI * 72f * time) * 0.52f;
            samples[i] = Mathf.Clamp((tone + noise * 0.28f) * envelope * 0.58f, -1f, 1f);
        }

        var clip = AudioClip.Create("Generated_Dark_Projectile_Impact", sampleCount, 1, sampleRate, false);
        clip.SetData(samples, 0);
        return clip;
    }

    private static Material CreateRuntimeMaterial(Color color)
    {
        var shader = Shader.Find("Universal Render Pipeline/Lit");
        if (shader == null)
        {
            shader = Shader.Find("Standard");
        }

        var material = new Material(shader)
        {
            name = "DarkProjectile_Runtime_Material"
        };
        if (material.HasProperty("_BaseColor"))
        {
            material.SetColor("_BaseColor", color);
        }

        if (material.HasProperty("_Color"))
        {
            material.SetColor("_Color", color);
        }

        // Emission uses a fixed colour whatever the color argument is, and enabling the keyword
        // makes the shader apply it.
        if (material.HasProperty("_EmissionColor"))
        {
            material.SetColor("_EmissionColor", new Color(0.35f, 0f, 0.7f, 1f));
            material.EnableKeyword("_EMISSION");
        }

        return material;
    }
}
