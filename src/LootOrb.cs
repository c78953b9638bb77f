/*
 * A floating pickup that gives one LootOrbType to the player's PlayerLootInventory. Spawn and
 * SpawnRandom build it in code. Awake sizes the trigger, sets a despawn deadline and adds a sphere
 * visual if no renderer exists, and Start colours every renderer. Each frame the orb spins, then
 * either drifts toward the player within attractRange or bobs in place. It is collected by trigger
 * contact or by a distance check, with a flag so the loot applies once.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(SphereCollider))]
public sealed class LootOrb : MonoBehaviour
{
    [Header("Loot")]
    public LootOrbType type;

    [Min(0.1f)]
    public float lifeTime = 18f;
    [Min(0.1f)]
    public float pickupRange = 1.05f;
    [Min(0f)]
    public float attractRange = 5.5f;
    [Min(0f)]
    public float attractSpeed = 8f;

    [Header("Visual")]
    public bool autoCreateVisual = true;
    [Min(0.05f)]
    public float visualScale = 0.32f;
    [Min(0f)]
    public float bobHeight = 0.14f;
    [Min(0f)]
    public float bobSpeed = 3.6f;
    [Min(0f)]
    public float spinSpeed = 95f;

    private SphereCollider sphereCollider;
    private PlayerLootInventory playerInventory;
    private Vector3 startPosition;
    private float despawnTime;
    private float phase;
    private bool collected;
    /// <summary>
    /// Owned by this orb and destroyed with it or when replaced.
    /// </summary>
    private Material runtimeMaterial;

    private void Awake()
    {
        sphereCollider = GetComponent<SphereCollider>();
        sphereCollider.isTrigger = true;
        // For code-spawned orbs this uses the field default, since Awake runs before any caller
        // can change it.
        sphereCollider.radius = pickupRange;
        startPosition = transform.position;
        // A random phase keeps neighbouring orbs from bobbing in step.
        phase = Random.value * 100f;
        // Scaled time, so the lifetime stops while the game is paused with timeScale zero.
        despawnTime = Time.time + lifeTime;
        EnsureVisual();
    }

    private void Start()
    {
        RefreshVisualColor();
    }

    private void Update()
    {
        if (Time.time >= despawnTime)
        {
            Destroy(gameObject);
            return;
        }

        ResolvePlayerInventory();
        UpdateMotion(Time.deltaTime);
    }

    private void OnDestroy()
    {
        if (runtimeMaterial != null)
        {
            Destroy(runtimeMaterial);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        PlayerLootInventory inventory = other != null ? other.GetComponentInParent<PlayerLootInventory>() : null;

        if (inventory != null)
        {
            Pickup(inventory);
        }
    }

    public static LootOrb SpawnRandom(Vector3 position)
    {
        // Integer Range excludes the maximum, so this picks enum values 0 to 3.
        return Spawn((LootOrbType)Random.Range(0, 4), position);
    }

    public static LootOrb Spawn(LootOrbType lootType, Vector3 position)
    {
        GameObject orbObject = new GameObject($"LootOrb_{lootType}");
        orbObject.transform.position = position;

        LootOrb orb = orbObject.AddComponent<LootOrb>();
        orb.type = lootType;
        return orb;
    }

    private void ResolvePlayerInventory()
    {
        if (playerInventory == null)
        {
            // Searched only until found, then cached.
            playerInventory = FindAnyObjectByType<PlayerLootInventory>();
        }
    }

    private void UpdateMotion(float deltaTime)
    {
        transform.Rotate(Vector3.up, spinSpeed * deltaTime, Space.World);

        if (playerInventory != null)
        {
            // The target is one unit above the inventory's origin.
            Vector3 toPlayer = playerInventory.transform.position + Vector3.up - transform.position;
            float distance = toPlayer.magnitude;

            // This catches the player even when no trigger contact occurs.
            if (distance <= pickupRange)
            {
                Pickup(playerInventory);
                return;
            }

            if (distance <= attractRange && distance > 0.01f)
            {
                // Moves attractSpeed per second; at 8 and a 0.016 s frame that is 0.128 units.
                // Resetting startPosition lets the bob resume from wherever the orb stops.
                transform.position += toPlayer.normalized * (attractSpeed * deltaTime);
                startPosition = transform.position;
                return;
            }
        }

        // Reached only when not attracted or collected.
        if (bobHeight > 0f)
        {
            float bob = Mathf.Sin((Time.time + phase) * bobSpeed) * bobHeight;
            transform.position = startPosition + Vector3.up * bob;
        }
    }

    private void Pickup(PlayerLootInventory inventory)
    {
        // Destroy is deferred, so the trigger and the range check can both reach here in one
        // frame; the flag lets only the first apply the loot.
        if (collected)
        {
            return;
        }

        collected = true;
        inventory.ApplyLoot(type);
        Destroy(gameObject);
    }

    private void EnsureVisual()
    {
        // An existing renderer means a visual was already supplied, so none is generated.
        if (!autoCreateVisual || GetComponentInChildren<Renderer>() != null)
        {
            return;
        }

        GameObject visual = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        visual.name = "LootOrb_Visual";
        visual.transform.SetParent(transform, false);
        visual.transform.localScale = Vector3.one * visualScale;

        Collider visualCollider = visual.GetComponent<Collider>();

        if (visualCollider != null)
        {
            // Removes the primitive's own collider so only the pickup trigger can touch the
            // player.
            Destroy(visualCollider);
        }

        Renderer visualRenderer = visual.GetComponent<Renderer>();

        if (visualRenderer != null)
        {
            visualRenderer.sharedMaterial = runtimeMaterial = CreateRuntimeMaterial(GetColor(type));
        }
    }

    private void RefreshVisualColor()
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        // One material serves every renderer, and the one it replaces is destroyed.
        if (runtimeMaterial != null)
        {
            Destroy(runtimeMaterial);
        }

        runtimeMaterial = CreateRuntimeMaterial(GetColor(type));

        for (int index = 0; index < renderers.Length; index++)
        {
            Renderer visualRenderer = renderers[index];

            if (visualRenderer != null)
            {
                visualRenderer.sharedMaterial = runtimeMaterial;
            }
        }
    }

    private static Color GetColor(LootOrbType lootType)
    {
        switch (lootType)
        {
            case LootOrbType.Speed:
                return new Color(0.2f, 0.85f, 0.42f, 0.92f);
            case LootOrbType.Jump:
                return new Color(0.22f, 0.68f, 1f, 0.92f);
            case LootOrbType.BeamCharge:
                return new Color(0.95f, 0.78f, 0.2f, 0.95f);
            case LootOrbType.Health:
                return new Color(0.92f, 0.08f, 0.08f, 0.92f);
            default:
                return Color.white;
        }
    }

    private static Material CreateRuntimeMaterial(Color color)
    {
        Shader shader = Shader.Find("Universal Render Pipeline/Lit");

        if (shader == null)
        {
            shader = Shader.Find("Standard");
        }

        Material material = new Material(shader);
        material.name = "LootOrb_Runtime_Material";
        // 3000 is Unity's transparent render queue, so the orb draws after opaque geometry.
        material.renderQueue = 3000;
        SetMaterialColor(material, "_BaseColor", color);
        SetMaterialColor(material, "_Color", color);
        // Emission is 1.8 times the colour, so the orb glows brighter than its base tint.
        SetMaterialColor(material, "_EmissionColor", color * 1.8f);
        // The helpers skip properties the chosen shader lacks, so the same calls work on both URP
        // Lit and Standard.
        SetMaterialFloat(material, "_Surface", 1f);
        material.EnableKeyword("_EMISSION");
        material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        return material;
    }

    private static void SetMaterialColor(Material material, string propertyName, Color value)
    {
        if (material.HasProperty(propertyName))
        {
            material.SetColor(propertyName, value);
        }
    }

    private static void SetMaterialFloat(Material material, string propertyName, float value)
    {
        if (material.HasProperty(propertyName))
        {
            material.SetFloat(propertyName, value);
        }
    }
}
