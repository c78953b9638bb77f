/*
 * Spawns waves of creatures while the player is inside this object's trigger volume. Presence
 * comes from two sources: the trigger callbacks and a per-frame bounds check. Every change of
 * presence restarts the timer. While the player is inside and alive, time accumulates, and each
 * spawnInterval seconds one wave of creaturesPerWave creatures is placed. Each creature is
 * positioned at a spawn point or at a random point around the zone centre, dropped onto the ground
 * with a downward raycast, and given the cached player, health and curse references. The creature
 * itself comes from the assigned prefab, then a Resources load, then an object built in code.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class DarkCreatureSpawnZone : MonoBehaviour
{
    /// <summary>
    /// Resources path tried only when creaturePrefab is unassigned; a blank or whitespace value
    /// skips the load and goes straight to the code-built creature.
    /// </summary>
    public string defaultCreatureResourcePath = "Combat/CultistMob";
    [Header("Spawn")]
    public DarkCreature creaturePrefab;
    /// <summary>
    /// Used in turn by wave index; a null or empty array, or a null entry, sends that creature to
    /// random placement instead.
    /// </summary>
    public Transform[] spawnPoints;
    [Min(1)]
    public int creaturesPerWave = 2;
    [Min(0.1f)]
    public float spawnInterval = 15f;
    [Min(0.1f)]
    public float spawnRadius = 5f;
    [Min(0f)]
    public float minDistanceFromPlayer = 4f;

    [Header("Grounding")]
    public LayerMask groundMask;
    [Min(0.5f)]
    public float groundProbeHeight = 12f;
    [Min(0.5f)]
    public float groundProbeDepth = 24f;
    /// <summary>
    /// At zero the random search never runs and every random-placed creature uses the fixed
    /// fallback point.
    /// </summary>
    [Min(0f)]
    public int maxSpawnAttempts = 24;

    [Header("Runtime")]
    [SerializeField]
    private bool playerInside;
    [SerializeField]
    private float timeInZone;

    private Transform player;
    private PlayerHealth playerHealth;
    private PlayerCurse playerCurse;
    private Collider zoneCollider;

    /// <summary>
    /// Editor-time counterpart of Awake: it guarantees a trigger collider and a ground mask as soon
    /// as the component is added or reset.
    /// </summary>
    private void Reset()
    {
        zoneCollider = GetComponent<Collider>();

        if (zoneCollider == null)
        {
            zoneCollider = gameObject.AddComponent<BoxCollider>();
        }

        zoneCollider.isTrigger = true;
        ResolveDefaultMasks();
    }

    private void Awake()
    {
        zoneCollider = GetComponent<Collider>();

        if (zoneCollider == null)
        {
            zoneCollider = gameObject.AddComponent<BoxCollider>();
        }

        zoneCollider.isTrigger = true;
        ResolveDefaultMasks();
        ResolvePlayerReferences();
    }

    private void Update()
    {
        // Runs before the presence check so the bounds test can mark the player inside even when
        // no trigger event has arrived.
        UpdatePlayerInsideFallback();

        if (!playerInside)
        {
            return;
        }

        ResolvePlayerReferences();

        // A missing or dead player pauses the timer without clearing it.
        if (player == null || playerHealth == null || playerHealth.IsDead)
        {
            return;
        }

        timeInZone += Time.deltaTime;

        if (timeInZone < spawnInterval)
        {
            return;
        }

        // Subtracting keeps the overshoot, so with an interval of 15 a frame reaching 15.02 leaves
        // 0.02 toward the next wave; at most one wave spawns per frame.
        timeInZone -= spawnInterval;
        SpawnWave();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!IsPlayer(other))
        {
            return;
        }

        playerInside = true;
        // Entering restarts the count, so the first wave waits a full interval.
        timeInZone = 0f;
        ResolvePlayerReferences(other.transform);
    }

    private void OnTriggerStay(Collider other)
    {
        if (!IsPlayer(other))
        {
            return;
        }

        // Unlike enter, stay keeps the accumulated time.
        playerInside = true;
        ResolvePlayerReferences(other.transform);
    }

    private void UpdatePlayerInsideFallback()
    {
        ResolvePlayerReferences();

        if (player == null || zoneCollider == null)
        {
            return;
        }

        // Bounds are the collider's axis-aligned box, which can be larger than a rotated or
        // non-box trigger shape.
        bool isInside = zoneCollider.bounds.Contains(player.position);

        // Only a change of state resets the timer, so an unchanged result leaves accumulation
        // alone.
        if (isInside && !playerInside)
        {
            playerInside = true;
            timeInZone = 0f;
        }
        else if (!isInside && playerInside)
        {
            playerInside = false;
            timeInZone = 0f;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!IsPlayer(other))
        {
            return;
        }

        playerInside = false;
        timeInZone = 0f;
    }

    [ContextMenu("Spawn Wave Now")]
    public void SpawnWave()
    {
        // If no player can be found, the creatures below are given null references.
        ResolvePlayerReferences();

        for (int index = 0; index < creaturesPerWave; index++)
        {
            Vector3 spawnPosition = FindSpawnPosition(index);
            DarkCreature creature = CreateCreature(spawnPosition);

            creature.player = player;
            creature.playerHealth = playerHealth;
            creature.playerCurse = playerCurse;
        }
    }

    private DarkCreature CreateCreature(Vector3 spawnPosition)
    {
        // Source order is the assigned prefab, then the Resources prefab, then a bare object built
        // from components.
        if (creaturePrefab != null)
        {
            return Instantiate(creaturePrefab, spawnPosition, Quaternion.identity);
        }

        if (TryLoadDefaultCreaturePrefab(out DarkCreature defaultPrefab))
        {
            return Instantiate(defaultPrefab, spawnPosition, Quaternion.identity);
        }

        GameObject creatureObject = new GameObject("DarkCreature");
        creatureObject.transform.position = spawnPosition;
        DarkCreature creature = creatureObject.AddComponent<DarkCreature>();
        creatureObject.AddComponent<DarkCreatureLootDropper>();
        creatureObject.AddComponent<SimpleCreatureVisualAnimator>();
        return creature;
    }

    private bool TryLoadDefaultCreaturePrefab(out DarkCreature defaultPrefab)
    {
        defaultPrefab = null;

        if (string.IsNullOrWhiteSpace(defaultCreatureResourcePath))
        {
            return false;
        }

        defaultPrefab = Resources.Load<DarkCreature>(defaultCreatureResourcePath);
        return defaultPrefab != null;
    }

    private Vector3 FindSpawnPosition(int waveIndex)
    {
        if (spawnPoints != null && spawnPoints.Length > 0)
        {
            // Abs keeps the index non-negative; with 3 points, creature 4 uses point 1, so waves
            // larger than the array reuse points.
            Transform point = spawnPoints[Mathf.Abs(waveIndex) % spawnPoints.Length];

            if (point != null)
            {
                return ProjectToGround(point.position);
            }
        }

        // Random samples centre on the collider bounds, not the transform, so they can differ from
        // the gizmo sphere drawn below.
        Vector3 center = zoneCollider != null ? zoneCollider.bounds.center : transform.position;

        for (int attempt = 0; attempt < maxSpawnAttempts; attempt++)
        {
            Vector2 circle = Random.insideUnitCircle * spawnRadius;
            Vector3 candidate = center + new Vector3(circle.x, 0f, circle.y);

            // Distance is measured on the horizontal plane only; candidates within
            // minDistanceFromPlayer are discarded.
            if (player != null && Vector3.Distance(Flatten(candidate), Flatten(player.position)) < minDistanceFromPlayer)
            {
                continue;
            }

            return ProjectToGround(candidate);
        }

        // After all attempts fail, the point sits ahead of the centre along this object's forward
        // by minDistanceFromPlayer, but at least 1 unit; with 4 it is 4 units ahead, and this
        // point is not checked against the player.
        return ProjectToGround(center + transform.forward * Mathf.Max(minDistanceFromPlayer, 1f));
    }

    private Vector3 ProjectToGround(Vector3 point)
    {
        int layerMask = groundMask.value != 0 ? groundMask.value : Physics.DefaultRaycastLayers;
        // The ray starts groundProbeHeight above the point and covers height plus depth, so with
        // 12 and 24 it finds ground from 12 above to 24 below; triggers are ignored and a miss
        // returns the point unchanged.
        Vector3 rayOrigin = point + Vector3.up * groundProbeHeight;
        float maxDistance = groundProbeHeight + groundProbeDepth;

        if (Physics.Raycast(
                rayOrigin,
                Vector3.down,
                out RaycastHit hit,
                maxDistance,
                layerMask,
                QueryTriggerInteraction.Ignore))
        {
            return hit.point;
        }

        return point;
    }

    /// <summary>
    /// A given transform is climbed to its controller; otherwise the scene is searched only while
    /// player is null. Health and curse are fetched only while null, so once found they are kept.
    /// </summary>
    private void ResolvePlayerReferences(Transform possiblePlayer = null)
    {
        if (possiblePlayer != null)
        {
            TamplierThirdPersonController controller = possiblePlayer.GetComponentInParent<TamplierThirdPersonController>();

            if (controller != null)
            {
                player = controller.transform;
            }
        }

        if (player == null)
        {
            TamplierThirdPersonController controller = FindAnyObjectByType<TamplierThirdPersonController>();

            if (controller != null)
            {
                player = controller.transform;
            }
        }

        if (player != null)
        {
            if (playerHealth == null)
            {
                playerHealth = player.GetComponent<PlayerHealth>();
            }

            if (playerCurse == null)
            {
                playerCurse = player.GetComponent<PlayerCurse>();
            }
        }
    }

    private bool IsPlayer(Collider other)
    {
        // Any collider with the controller on itself or a parent counts as the player.
        return other != null && other.GetComponentInParent<TamplierThirdPersonController>() != null;
    }

    private void ResolveDefaultMasks()
    {
        if (groundMask.value != 0)
        {
            return;
        }

        // GetMask yields 0 when no layer named Ground exists, so the default raycast layers are
        // used instead.
        int ground = LayerMask.GetMask("Ground");
        groundMask = ground != 0 ? ground : Physics.DefaultRaycastLayers;
    }

    private static Vector3 Flatten(Vector3 value)
    {
        value.y = 0f;
        return value;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.28f, 0f, 0.05f, 0.55f);
        Gizmos.DrawWireSphere(transform.position, spawnRadius);
    }
}
