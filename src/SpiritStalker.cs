/*
 * Shows one to four spirit figures at hidden ground spots near the player on a timer, walks them
 * toward the player, and ends each hunt by banishment when the camera keeps one in view long
 * enough, by a kill when one gets within reach, or by timeout. Update runs a two-state loop: while
 * idle it waits for nextAppearanceTime and calls TryAppear, and while hunting it turns the
 * spirits, tests visibility, adds up look time, moves them and checks reach. Follow speed, banish
 * look time and whether watched spirits freeze all come from the player's MaxHealth bucket, while
 * the curse level picks how many spirits appear. Every hunt end, including a failed placement,
 * calls HideSpirit and then ScheduleNextAppearance, which resets the shared hunt flags. Missing
 * references, the spirit visual, its clones and the bell sound are found or built at runtime.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public sealed class SpiritStalker : MonoBehaviour
{
    /// <summary>
    /// Buckets of PlayerHealth.MaxHealth picked by GetCurrentMaxHealthStage; each one sets a follow
    /// speed, a banish look time and whether the spirits freeze while watched.
    /// </summary>
    private enum MaxHealthStage
    {
        MaxHealth100,
        MaxHealth75,
        MaxHealth50,
        MaxHealth25
    }

    [Header("Curse Scaling")]
    [Min(0)]
    public int doubleSpiritCurseThreshold = 30;
    [Range(1, 4)]
    public int normalSpiritCount = 1;
    [Range(1, 4)]
    public int cursedSpiritCount = 2;

    [Header("Self Setup")]
    public bool autoCreateSpiritVisual = true;
    /// <summary>
    /// Resources path tried by ResolveSpiritVisualPrefab when no prefab is assigned; a blank path
    /// means the capsule fallback is built instead.
    /// </summary>
    public string spiritVisualResourcePath = "Combat/SpiritVisual";
    public bool autoCreateBellSound = true;
    /// <summary>
    /// Name of the built root; clones get a numeric suffix that starts at 2.
    /// </summary>
    public string generatedSpiritName = "Spirit_Visual_Generated";

    [Header("References")]
    public Transform player;
    public PlayerHealth playerHealth;
    public PlayerCurse playerCurse;
    public Camera playerCamera;
    /// <summary>
    /// Primary spirit object, moved, shown and hidden as a whole, and the template that every extra
    /// spirit is cloned from.
    /// </summary>
    public GameObject spiritRoot;
    public Transform faceTarget;
    public GameObject spiritVisualPrefab;

    [Header("Timing")]
    [Min(0f)]
    public float firstAppearanceDelay = 120f;
    /// <summary>
    /// Range for the delay after a banish, kill or timeout; the ends may be given in either order,
    /// and equal ends give a fixed delay.
    /// </summary>
    public Vector2 appearanceDelayRange = new Vector2(120f, 120f);
    [Min(1f)]
    public float maxHuntTime = 105f;
    [Min(0f)]
    public float retryDelayWhenNoPointFound = 2f;

    [Header("Max Health Hunt")]
    [Tooltip("Used when PlayerHealth.MaxHealth is 75. CurrentHealth does not affect this.")]
    [Min(0.1f)]
    public float followSpeedAt75Health = 1.15f;
    [Tooltip("Used when PlayerHealth.MaxHealth is 50. CurrentHealth does not affect this.")]
    [Min(0.1f)]
    public float followSpeedAt50Health = 1.45f;
    [Tooltip("Used when PlayerHealth.MaxHealth is 25. CurrentHealth does not affect this.")]
    [Min(0.1f)]
    public float followSpeedAt25Health = 1.80f;
    [Min(0.2f)]
    public float killDistance = 1.2f;
    [Min(1)]
    public int killDamage = 9999;
    public bool reloadSceneIfNoHealthComponent = true;

    [Header("Max Health Banish Time")]
    [Tooltip("Uses PlayerHealth.MaxHealth, not PlayerHealth.CurrentHealth.")]
    public float banishLookTimeAt100Health;
    [Tooltip("Uses PlayerHealth.MaxHealth, not PlayerHealth.CurrentHealth.")]
    [Min(0f)]
    public float banishLookTimeAt75Health = 6f;
    [Tooltip("Uses PlayerHealth.MaxHealth, not PlayerHealth.CurrentHealth.")]
    [Min(0f)]
    public float banishLookTimeAt50Health = 15f;
    [Tooltip("Uses PlayerHealth.MaxHealth, not PlayerHealth.CurrentHealth.")]
    [Min(0f)]
    public float banishLookTimeAt25Health = 30f;

    [Header("Placement")]
    public bool spawnAroundPlayer = true;
    /// <summary>
    /// Full width and depth of the square searched when spawnAroundPlayer is off, centered on the
    /// player.
    /// </summary>
    public Vector2 areaSize = new Vector2(42f, 42f);
    [Min(0f)]
    public float minDistanceFromPlayer = 8f;
    [Min(0.1f)]
    public float maxDistanceFromPlayer = 18f;
    [Min(0.5f)]
    public float groundProbeHeight = 16f;
    [Min(0.5f)]
    public float groundProbeDepth = 32f;
    [Min(0f)]
    public float heightAboveGround = 0.05f;
    [Min(0.05f)]
    public float clearanceRadius = 0.45f;
    [Min(0.2f)]
    public float clearanceHeight = 2f;
    /// <summary>
    /// Candidates whose ground is more than this above the player's ground are rejected; zero or
    /// less turns the check off.
    /// </summary>
    [Min(0f)]
    public float maxSpawnHeightAbovePlayerGround = 0.45f;
    [Min(1)]
    public int maxSpawnAttempts = 44;
    public bool avoidSpawningInCameraView = true;
    public bool fallbackToAnyColliderForGround = true;

    [Header("Masks")]
    public LayerMask groundMask;
    public LayerMask blockingMask;
    public LayerMask visibilityBlockingMask;

    [Header("Visibility")]
    public Vector3 visibilityPointOffset = new Vector3(0f, 1.15f, 0f);
    [Range(0f, 0.25f)]
    public float viewportPadding = 0.02f;
    public bool requireLineOfSight = true;

    [Header("Bell")]
    public AudioSource bellSource;
    public AudioClip bellClip;
    [Range(0f, 1f)]
    public float bellVolume = 0.35f;
    public Vector2 bellPitchRange = new Vector2(0.92f, 1.08f);
    [Range(0f, 1f)]
    public float generatedBellDecay = 0.85f;

    [Header("Events")]
    public UnityEvent onAppeared;
    public UnityEvent onSeen;
    public UnityEvent onBanished;
    public UnityEvent onTimedOut;
    public UnityEvent onKilledPlayer;

    /// <summary>
    /// Inspector mirror of the live state, rewritten every frame by UpdateDebugState.
    /// </summary>
    [Header("Runtime Debug")]
    [SerializeField] private MaxHealthStage debugStageUsesMaxHealth;
    [SerializeField] private int debugMaxHealthUsed;
    [SerializeField] private int debugCurrentHealthIgnored;
    [SerializeField] private bool debugIsHunting;
    [SerializeField] private bool debugSeenByCamera;
    [SerializeField] private float debugCurrentFollowSpeed;
    [SerializeField] private float debugRequiredLookTime;
    [SerializeField] private int debugCurseUsed;
    [SerializeField] private int debugActiveSpiritCount;
    [SerializeField] private string debugState;

    private Renderer[] renderers;
    private Material generatedMaterial;
    private AudioClip generatedBellClip;
    /// <summary>
    /// Spirits placed in the current hunt, in spawn order; HideSpirit clears it, so it is empty
    /// between hunts.
    /// </summary>
    private readonly System.Collections.Generic.List<GameObject> activeSpiritRoots = new System.Collections.Generic.List<GameObject>(4);
    /// <summary>
    /// Clones of spiritRoot used for the second to fourth spirits; they are kept between hunts and
    /// the list only grows.
    /// </summary>
    private readonly System.Collections.Generic.List<GameObject> extraSpiritRoots = new System.Collections.Generic.List<GameObject>(3);

    /// <summary>
    /// Shared buffers for the non-allocating physics queries; results past 24 are not returned.
    /// </summary>
    private readonly Collider[] clearanceHits = new Collider[24];
    private readonly RaycastHit[] visibilityHits = new RaycastHit[24];

    private float nextAppearanceTime;
    private float currentHuntEndTime;
    /// <summary>
    /// Seconds of unbroken sight; it resets on the first frame in which no spirit is seen.
    /// </summary>
    private float continuousLookTime;
    private bool isHunting;
    private bool wasSeenLastFrame;

    private void Reset()
    {
        ResolveDefaultMasks();
    }

    private void Awake()
    {
        ResolveReferences();
        ResolveDefaultMasks();
        EnsureSpiritVisual();
        EnsureBellSource();
        CacheRenderers();
        HideSpirit();
        ScheduleNextAppearance(firstAppearanceDelay);
    }

    private void Update()
    {
        // References are resolved every frame so a player or camera that turns up later is picked
        // up; the debug state is written before the null check so the inspector shows why nothing
        // happens.
        ResolveReferences();
        UpdateDebugState("Waiting for references", false);

        if (spiritRoot == null || playerCamera == null || player == null)
            return;

        if (!isHunting)
        {
            UpdateDebugState("Waiting for next appearance", false);
            if (Time.time >= nextAppearanceTime)
                TryAppear();

            return;
        }

        // Turning comes before the sight test because the test uses renderer bounds, which depend
        // on the rotation.
        FacePlayer();

        bool isSeen = IsSeenByPlayerCamera();
        bool keepsChasingWhileSeen = ShouldKeepChasingWhileSeen();
        UpdateDebugState(GetHuntStateText(isSeen, keepsChasingWhileSeen), isSeen);

        // Banish ends the hunt and clears activeSpiritRoots, so when the spirits keep chasing
        // while seen, the movement and kill steps below run over an empty list and do nothing.
        if (isSeen)
        {
            if (!wasSeenLastFrame)
                onSeen?.Invoke();

            wasSeenLastFrame = true;
            // Example at MaxHealth 50: the look time is 15 seconds, about 900 seen frames in a row
            // at 60 frames per second, and a single unseen frame restarts the count.
            continuousLookTime += Time.deltaTime;
            if (continuousLookTime >= GetRequiredBanishLookTime())
                Banish();
            
            // In the 75 and full buckets a watched spirit stays frozen; at MaxHealth 50 and below
            // it keeps moving while the player looks.
            if (!keepsChasingWhileSeen)
                return;
        }
        else
        {
            wasSeenLastFrame = false;
            continuousLookTime = 0f;
        }

        MoveTowardPlayer(Time.deltaTime);
        TryKillPlayerIfReached();

        // isHunting is checked again because a kill in this frame has already ended the hunt and
        // scheduled the next one.
        if (isHunting && Time.time >= currentHuntEndTime)
        {
            HideSpirit();
            ScheduleNextAppearance(RandomDelay());
            onTimedOut?.Invoke();
        }
    }

    [ContextMenu("Force Appear")]
    public void ForceAppear()
    {
        ResolveReferences();
        ResolveDefaultMasks();
        EnsureSpiritVisual();
        EnsureBellSource();
        CacheRenderers();
        TryAppear();
    }

    [ContextMenu("Hide Spirit")]
    public void HideSpirit()
    {
        isHunting = false;
        continuousLookTime = 0f;
        wasSeenLastFrame = false;
        activeSpiritRoots.Clear();

        if (spiritRoot != null)
            spiritRoot.SetActive(false);

        for (int i = 0; i < extraSpiritRoots.Count; i++)
        {
            if (extraSpiritRoots[i] != null)
                extraSpiritRoots[i].SetActive(false);
        }
    }

    private void TryAppear()
    {
        int desiredCount = GetDesiredSpiritCount();
        EnsureSpiritRootCount(desiredCount);
        activeSpiritRoots.Clear();

        for (int i = 0; i < desiredCount; i++)
        {
            GameObject root = GetSpiritRootByIndex(i);
            // A null root means spiritRoot could not be built, which counts as a failed placement.
            if (root == null || !TryFindSpawnPoint(out Vector3 spawnPoint))
            {
                HideSpirit();
                ScheduleNextAppearance(retryDelayWhenNoPointFound);
                return;
            }

            root.transform.position = spawnPoint;
            root.SetActive(true);
            activeSpiritRoots.Add(root);
        }

        FacePlayer();
        isHunting = true;
        continuousLookTime = 0f;
        wasSeenLastFrame = false;
        // The hunt clock starts only after every spirit is placed.
        currentHuntEndTime = Time.time + maxHuntTime;
        PlayBell();
        onAppeared?.Invoke();
    }

    private bool TryFindSpawnPoint(out Vector3 spawnPoint)
    {
        // Tries the configured ground mask first, then, if allowed and different, all default
        // raycast layers; each pass makes up to maxSpawnAttempts tries, so up to 88 with the
        // defaults.
        if (TryFindSpawnPointUsingMask(groundMask.value, out spawnPoint))
            return true;

        if (fallbackToAnyColliderForGround && groundMask.value != Physics.DefaultRaycastLayers)
            return TryFindSpawnPointUsingMask(Physics.DefaultRaycastLayers, out spawnPoint);

        return false;
    }

    private bool TryFindSpawnPointUsingMask(int groundLayerMask, out Vector3 spawnPoint)
    {
        // Candidates start at the player's height, and the ground ray then sets the real height.
        Vector3 center = player != null ? player.position : transform.position;
        int usableGroundMask = groundLayerMask != 0 ? groundLayerMask : Physics.DefaultRaycastLayers;

        for (int attempt = 0; attempt < maxSpawnAttempts; attempt++)
        {
            Vector3 candidateXZ = spawnAroundPlayer ? RandomPointAround(center) : RandomPointInsideArea(center);
            Vector3 rayStart = candidateXZ + Vector3.up * groundProbeHeight;
            float rayLength = groundProbeHeight + groundProbeDepth;

            if (!Physics.Raycast(rayStart, Vector3.down, out RaycastHit groundHit, rayLength, usableGroundMask, QueryTriggerInteraction.Ignore))
                continue;

            // A normal with y below 0.55 rejects surfaces tilted more than about 57 degrees from
            // horizontal.
            if (groundHit.normal.y < 0.55f)
                continue;

            if (IsTooHighAbovePlayerGround(groundHit.point.y, usableGroundMask))
                continue;

            Vector3 candidatePoint = groundHit.point + Vector3.up * heightAboveGround;

            // The ground collider itself is skipped in the clearance test because the bottom of
            // the capsule almost touches it.
            if (!HasClearance(candidatePoint, groundHit.collider))
                continue;

            // The point is raised by visibilityPointOffset so the hidden-spawn check tests the
            // same height as the sighting test for a root with no renderers.
            if (avoidSpawningInCameraView && CanCameraSeePoint(candidatePoint + visibilityPointOffset))
                continue;

            spawnPoint = candidatePoint;
            return true;
        }

        // The zero vector only fills the out parameter; callers use it only when the result is
        // true.
        spawnPoint = Vector3.zero;
        return false;
    }

    private Vector3 RandomPointAround(Vector3 center)
    {
        float angle = Random.Range(0f, Mathf.PI * 2f);
        float distance = Random.Range(minDistanceFromPlayer, Mathf.Max(minDistanceFromPlayer + 0.1f, maxDistanceFromPlayer));
        Vector2 offset = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * distance;
        return new Vector3(center.x + offset.x, center.y, center.z + offset.y);
    }

    private Vector3 RandomPointInsideArea(Vector3 center)
    {
        // Example: an areaSize of 42 by 42 gives offsets from -21 to 21 on x and on z.
        return new Vector3(
            center.x + Random.Range(-areaSize.x * 0.5f, areaSize.x * 0.5f),
            center.y,
            center.z + Random.Range(-areaSize.y * 0.5f, areaSize.y * 0.5f)
        );
    }

    private bool HasClearance(Vector3 point, Collider groundCollider)
    {
        int usableBlockingMask = blockingMask.value != 0 ? blockingMask.value : Physics.DefaultRaycastLayers;
        Vector3 capsuleStart = point + Vector3.up * clearanceRadius;
        Vector3 capsuleEnd = point + Vector3.up * Mathf.Max(clearanceRadius, clearanceHeight);
        int hitCount = Physics.OverlapCapsuleNonAlloc(
            capsuleStart,
            capsuleEnd,
            clearanceRadius,
            clearanceHits,
            usableBlockingMask,
            QueryTriggerInteraction.Ignore
        );

        for (int i = 0; i < hitCount; i++)
        {
            Collider hit = clearanceHits[i];
            // Each slot is emptied as it is read so the shared buffer holds no old colliders for
            // later queries.
            clearanceHits[i] = null;

            // Player, camera and spirit hierarchies don't count as blockers; any other collider
            // rejects the point.
            if (hit == null || hit == groundCollider || IsIgnoredCollider(hit))
                continue;

            return false;
        }

        return true;
    }

    private void MoveTowardPlayer(float deltaTime)
    {
        float followSpeed = GetFollowSpeed();
        // Speed is zero in the full MaxHealth bucket, which keeps the spirits in place.
        if (followSpeed <= 0f)
            return;

        if (activeSpiritRoots.Count == 0)
            return;

        for (int i = 0; i < activeSpiritRoots.Count; i++)
        {
            GameObject root = activeSpiritRoots[i];
            if (root == null || !root.activeSelf)
                continue;

            Vector3 currentPosition = root.transform.position;
            Vector3 target = player.position;
            target.y = currentPosition.y;

            Vector3 direction = target - currentPosition;
            // Within 0.01 units horizontally there is no direction to normalize, so the spirit
            // stays put.
            if (direction.sqrMagnitude < 0.0001f)
                continue;

            Vector3 moved = currentPosition + direction.normalized * (followSpeed * deltaTime);
            moved = ProjectPointToGround(moved, currentPosition.y);
            root.transform.position = moved;
        }
    }

    private Vector3 ProjectPointToGround(Vector3 point, float fallbackY)
    {
        int usableGroundMask = groundMask.value != 0 ? groundMask.value : Physics.DefaultRaycastLayers;
        Vector3 rayStart = point + Vector3.up * groundProbeHeight;
        float rayLength = groundProbeHeight + groundProbeDepth;

        if (Physics.Raycast(rayStart, Vector3.down, out RaycastHit hit, rayLength, usableGroundMask, QueryTriggerInteraction.Ignore))
            return hit.point + Vector3.up * heightAboveGround;

        if (fallbackToAnyColliderForGround && Physics.Raycast(rayStart, Vector3.down, out hit, rayLength, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            return hit.point + Vector3.up * heightAboveGround;

        point.y = fallbackY;
        return point;
    }

    private void TryKillPlayerIfReached()
    {
        for (int i = 0; i < activeSpiritRoots.Count; i++)
        {
            GameObject root = activeSpiritRoots[i];
            if (root == null || !root.activeSelf)
                continue;

            if (!IsRootTooFarToKill(root))
            {
                KillPlayerAndReset();
                return;
            }
        }
    }

    private bool IsRootTooFarToKill(GameObject root)
    {
        Vector3 spiritPosition = root.transform.position;
        Vector3 playerPosition = player.position;
        spiritPosition.y = 0f;
        playerPosition.y = 0f;
        return Vector3.Distance(spiritPosition, playerPosition) > killDistance;
    }

    private void KillPlayerAndReset()
    {
        if (playerHealth != null)
            playerHealth.Damage(Mathf.Max(killDamage, playerHealth.CurrentHealth));
        else if (reloadSceneIfNoHealthComponent)
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);

        HideSpirit();
        ScheduleNextAppearance(RandomDelay());
        onKilledPlayer?.Invoke();
    }

    private float GetFollowSpeed()
    {
        MaxHealthStage stage = GetCurrentMaxHealthStage();

        if (stage == MaxHealthStage.MaxHealth100)
            return 0f;

        switch (stage)
        {
            case MaxHealthStage.MaxHealth25:
                return followSpeedAt25Health;
            case MaxHealthStage.MaxHealth50:
                return followSpeedAt50Health;
            default:
                return followSpeedAt75Health;
        }
    }

    private float GetRequiredBanishLookTime()
    {
        MaxHealthStage stage = GetCurrentMaxHealthStage();

        if (stage == MaxHealthStage.MaxHealth100)
            return banishLookTimeAt100Health;

        switch (stage)
        {
            case MaxHealthStage.MaxHealth25:
                return banishLookTimeAt25Health;
            case MaxHealthStage.MaxHealth50:
                return banishLookTimeAt50Health;
            default:
                return banishLookTimeAt75Health;
        }
    }

    private bool ShouldKeepChasingWhileSeen()
    {
        MaxHealthStage stage = GetCurrentMaxHealthStage();

        return stage == MaxHealthStage.MaxHealth50 || stage == MaxHealthStage.MaxHealth25;
    }

    private static string GetHuntStateText(bool seen, bool keepsChasingWhileSeen)
    {
        if (!seen)
            return "Hunting: moving toward player";

        if (!keepsChasingWhileSeen)
            return "Frozen: camera is watching";

        return "Seen: still chasing at low MaxHealth";
    }

    private MaxHealthStage GetCurrentMaxHealthStage()
    {
        int maxHealth = GetPlayerMaxHealthForSpirit();

        if (maxHealth >= 100)
            return MaxHealthStage.MaxHealth100;

        if (maxHealth <= 25)
            return MaxHealthStage.MaxHealth25;

        if (maxHealth <= 50)
            return MaxHealthStage.MaxHealth50;

        return MaxHealthStage.MaxHealth75;
    }

    private int GetPlayerMaxHealthForSpirit()
    {
        if (playerHealth == null)
            return 100;

        return Mathf.Max(1, playerHealth.MaxHealth);
    }

    private void UpdateDebugState(string state, bool seenByCamera)
    {
        debugMaxHealthUsed = playerHealth != null ? playerHealth.MaxHealth : 100;
        debugCurrentHealthIgnored = playerHealth != null ? playerHealth.CurrentHealth : 100;
        debugStageUsesMaxHealth = GetCurrentMaxHealthStage();
        debugIsHunting = isHunting;
        debugSeenByCamera = seenByCamera;
        debugCurrentFollowSpeed = GetFollowSpeed();
        debugRequiredLookTime = GetRequiredBanishLookTime();
        debugCurseUsed = playerCurse != null ? playerCurse.CurrentCurse : 0;
        debugActiveSpiritCount = activeSpiritRoots.Count;
        debugState = state;
    }

    private bool IsSeenByPlayerCamera()
    {
        if (activeSpiritRoots.Count > 0)
        {
            for (int i = 0; i < activeSpiritRoots.Count; i++)
            {
                if (IsRootSeenByPlayerCamera(activeSpiritRoots[i]))
                    return true;
            }

            return false;
        }

        return IsRootSeenByPlayerCamera(spiritRoot);
    }

    private bool IsRootSeenByPlayerCamera(GameObject root)
    {
        if (root == null)
            return false;

        Renderer[] rootRenderers = root.GetComponentsInChildren<Renderer>(false);
        if (rootRenderers == null || rootRenderers.Length == 0)
            return CanCameraSeePoint(root.transform.position + visibilityPointOffset);

        for (int i = 0; i < rootRenderers.Length; i++)
        {
            Renderer renderer = rootRenderers[i];
            if (renderer == null || !renderer.enabled)
                continue;

            Bounds bounds = renderer.bounds;
            if (CanCameraSeePoint(bounds.center))
                return true;

            if (CanCameraSeePoint(new Vector3(bounds.min.x, bounds.center.y, bounds.center.z)))
                return true;

            if (CanCameraSeePoint(new Vector3(bounds.max.x, bounds.center.y, bounds.center.z)))
                return true;

            if (CanCameraSeePoint(new Vector3(bounds.center.x, bounds.min.y, bounds.center.z)))
                return true;

            if (CanCameraSeePoint(new Vector3(bounds.center.x, bounds.max.y, bounds.center.z)))
                return true;
        }

        return false;
    }

    private bool CanCameraSeePoint(Vector3 worldPoint)
    {
        if (playerCamera == null)
            return false;

        Vector3 viewport = playerCamera.WorldToViewportPoint(worldPoint);
        // Zero or negative z means the point is on or behind the camera plane, where its x and y
        // mean nothing.
        if (viewport.z <= 0f)
            return false;

        float min = -viewportPadding;
        float max = 1f + viewportPadding;
        bool insideViewport = viewport.x >= min && viewport.x <= max && viewport.y >= min && viewport.y <= max;
        if (!insideViewport)
            return false;

        // An empty visibility mask turns off the line-of-sight test; ResolveDefaultMasks normally
        // fills it with the default layers.
        if (!requireLineOfSight || visibilityBlockingMask.value == 0)
            return true;

        Vector3 origin = playerCamera.transform.position;
        Vector3 toPoint = worldPoint - origin;
        float distance = toPoint.magnitude;
        if (distance <= 0.01f)
            return true;

        Vector3 direction = toPoint / distance;
        // Hits come back in no set order, so the nearest spirit hit and the nearest blocking hit
        // are each found by taking the minimum.
        int hitCount = Physics.RaycastNonAlloc(origin, direction, visibilityHits, distance, visibilityBlockingMask, QueryTriggerInteraction.Ignore);
        float spiritHitDistance = float.PositiveInfinity;
        float blockingHitDistance = float.PositiveInfinity;

        for (int i = 0; i < hitCount; i++)
        {
            RaycastHit hit = visibilityHits[i];
            if (hit.collider == null)
                continue;

            // Only the primary root's hierarchy counts as a spirit hit; colliders of the extra
            // roots, the player and the camera are neither spirit nor blocker.
            if (spiritRoot != null && hit.transform.IsChildOf(spiritRoot.transform))
                spiritHitDistance = Mathf.Min(spiritHitDistance, hit.distance);
            else if (!IsIgnoredCollider(hit.collider))
                blockingHitDistance = Mathf.Min(blockingHitDistance, hit.distance);
        }

        // The point is seen when nothing blocks it, or when a spirit collider is hit before the
        // first blocker.
        return spiritHitDistance < blockingHitDistance || float.IsPositiveInfinity(blockingHitDistance);
    }

    private void Banish()
    {
        HideSpirit();
        ScheduleNextAppearance(RandomDelay());
        onBanished?.Invoke();
    }

    private void FacePlayer()
    {
        Transform target = faceTarget != null ? faceTarget : player;
        if (target == null)
            return;

        if (activeSpiritRoots.Count > 0)
        {
            for (int i = 0; i < activeSpiritRoots.Count; i++)
                FaceRoot(activeSpiritRoots[i], target);

            return;
        }

        FaceRoot(spiritRoot, target);
    }

    private static void FaceRoot(GameObject root, Transform target)
    {
        if (root == null || target == null)
            return;

        Vector3 direction = target.position - root.transform.position;
        direction.y = 0f;

        if (direction.sqrMagnitude <= 0.001f)
            return;

        root.transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
    }

    private void PlayBell()
    {
        if (bellSource == null)
            return;

        AudioClip clipToPlay = bellClip != null ? bellClip : generatedBellClip;
        if (clipToPlay == null && autoCreateBellSound)
        {
            generatedBellClip = CreateGeneratedBellClip();
            clipToPlay = generatedBellClip;
        }

        if (clipToPlay == null)
            return;

        // The bell plays from the first spirit's position; a source built by EnsureBellSource
        // fades linearly between 4 and 28 units.
        GameObject soundOwner = activeSpiritRoots.Count > 0 ? activeSpiritRoots[0] : spiritRoot;
        if (soundOwner != null)
            bellSource.transform.position = soundOwner.transform.position;

        // The pitch range ends may be given in either order.
        bellSource.pitch = Random.Range(
            Mathf.Min(bellPitchRange.x, bellPitchRange.y),
            Mathf.Max(bellPitchRange.x, bellPitchRange.y)
        );
        bellSource.PlayOneShot(clipToPlay, bellVolume);
    }

    private void ScheduleNextAppearance(float delay)
    {
        nextAppearanceTime = Time.time + Mathf.Max(0f, delay);
    }

    private float RandomDelay()
    {
        float min = Mathf.Min(appearanceDelayRange.x, appearanceDelayRange.y);
        float max = Mathf.Max(appearanceDelayRange.x, appearanceDelayRange.y);
        return Random.Range(min, max);
    }

    private void ResolveReferences()
    {
        if (playerCamera == null)
            playerCamera = Camera.main;

        if (player == null)
        {
            var controller = FindAnyObjectByType<TamplierThirdPersonController>();
            if (controller != null)
                player = controller.transform;
        }

        if (playerHealth == null && player != null)
            playerHealth = player.GetComponent<PlayerHealth>();

        if (playerCurse == null && player != null)
            playerCurse = player.GetComponent<PlayerCurse>();

        if (faceTarget == null)
            faceTarget = player;
    }

    private void ResolveDefaultMasks()
    {
        if (groundMask.value == 0)
        {
            int groundLayer = LayerMask.GetMask("Ground");
            groundMask = groundLayer != 0 ? groundLayer : Physics.DefaultRaycastLayers;
        }

        if (blockingMask.value == 0)
            blockingMask = Physics.DefaultRaycastLayers;

        if (visibilityBlockingMask.value == 0)
            visibilityBlockingMask = Physics.DefaultRaycastLayers;
    }

    private bool IsTooHighAbovePlayerGround(float candidateGroundY, int groundLayerMask)
    {
        if (player == null || maxSpawnHeightAbovePlayerGround <= 0f)
            return false;

        Vector3 playerRayStart = player.position + Vector3.up * groundProbeHeight;
        float playerRayLength = groundProbeHeight + groundProbeDepth;
        if (!Physics.Raycast(
            playerRayStart,
            Vector3.down,
            out RaycastHit playerGroundHit,
            playerRayLength,
            groundLayerMask,
            QueryTriggerInteraction.Ignore
        ))
        {
            if (!fallbackToAnyColliderForGround || !Physics.Raycast(
                playerRayStart,
                Vector3.down,
                out playerGroundHit,
                playerRayLength,
                Physics.DefaultRaycastLayers,
                QueryTriggerInteraction.Ignore
            ))
            {
                return false;
            }
        }

        return candidateGroundY > playerGroundHit.point.y + maxSpawnHeightAbovePlayerGround;
    }

    private bool IsIgnoredCollider(Collider hit)
    {
        if (hit == null)
            return true;

        Transform current = hit.transform;
        return IsTransformInside(current, player)
            || IsTransformInsideAnySpiritRoot(current)
            || (playerCamera != null && IsTransformInside(current, playerCamera.transform));
    }

    private bool IsTransformInsideAnySpiritRoot(Transform current)
    {
        if (IsTransformInside(current, spiritRoot != null ? spiritRoot.transform : null))
            return true;

        for (int i = 0; i < extraSpiritRoots.Count; i++)
        {
            GameObject root = extraSpiritRoots[i];
            if (root != null && IsTransformInside(current, root.transform))
                return true;
        }

        return false;
    }

    private static bool IsTransformInside(Transform current, Transform root)
    {
        return current != null && root != null && current.IsChildOf(root);
    }

    private int GetDesiredSpiritCount()
    {
        int count = playerCurse != null && playerCurse.CurrentCurse >= doubleSpiritCurseThreshold
            ? cursedSpiritCount
            : normalSpiritCount;
        return Mathf.Clamp(count, 1, 4);
    }

    private void EnsureSpiritRootCount(int count)
    {
        EnsureSpiritVisual();
        if (spiritRoot == null)
            return;

        int desiredExtraCount = Mathf.Clamp(count, 1, 4) - 1;
        while (extraSpiritRoots.Count < desiredExtraCount)
        {
            GameObject clone = Instantiate(spiritRoot, spiritRoot.transform.parent);
            clone.name = $"{generatedSpiritName}_{extraSpiritRoots.Count + 2}";
            clone.SetActive(false);
            extraSpiritRoots.Add(clone);
        }
    }

    private GameObject GetSpiritRootByIndex(int index)
    {
        if (index <= 0)
            return spiritRoot;

        int extraIndex = index - 1;
        if (extraIndex < 0 || extraIndex >= extraSpiritRoots.Count)
            return null;

        return extraSpiritRoots[extraIndex];
    }

    private void EnsureSpiritVisual()
    {
        if (spiritRoot != null || !autoCreateSpiritVisual)
            return;

        GameObject root = new GameObject(generatedSpiritName);
        root.transform.SetParent(transform, false);

        int spiritLayer = LayerMask.NameToLayer("Spirit");
        if (spiritLayer >= 0)
            root.layer = spiritLayer;

        GameObject prefab = ResolveSpiritVisualPrefab();
        GameObject visual;

        if (prefab != null)
        {
            visual = Instantiate(prefab, root.transform);
            visual.name = "Spirit_Model";
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localRotation = Quaternion.identity;
            // Colliders are removed so the model takes no part in collisions or physics queries;
            // Destroy takes effect at the end of the frame.
            RemoveChildColliders(visual);
        }
        else
        {
            visual = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            visual.name = "Spirit_Body";
            visual.transform.SetParent(root.transform, false);
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localScale = new Vector3(0.62f, 1.45f, 0.62f);

            Collider collider = visual.GetComponent<Collider>();
            if (collider != null)
                Destroy(collider);

            Renderer renderer = visual.GetComponentInChildren<Renderer>();
            if (renderer != null)
                renderer.sharedMaterial = CreateRuntimeSpiritMaterial();
        }

        if (spiritLayer >= 0)
            SetLayerRecursively(visual, spiritLayer);

        if (visual.GetComponent<SpiritVisualFlicker>() == null)
            visual.AddComponent<SpiritVisualFlicker>();

        spiritRoot = root;
    }

    private GameObject ResolveSpiritVisualPrefab()
    {
        if (spiritVisualPrefab != null)
            return spiritVisualPrefab;

        if (string.IsNullOrWhiteSpace(spiritVisualResourcePath))
            return null;

        spiritVisualPrefab = Resources.Load<GameObject>(spiritVisualResourcePath);
        return spiritVisualPrefab;
    }

    private static void RemoveChildColliders(GameObject root)
    {
        if (root == null)
            return;

        Collider[] colliders = root.GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i] != null)
                Destroy(colliders[i]);
        }
    }

    private static void SetLayerRecursively(GameObject root, int layer)
    {
        if (root == null || layer < 0)
            return;

        Transform[] transforms = root.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < transforms.Length; i++)
            transforms[i].gameObject.layer = layer;
    }

    private void EnsureBellSource()
    {
        if (!autoCreateBellSound)
            return;

        if (bellSource == null)
        {
            GameObject bellObject = new GameObject("Spirit_Bell_Audio");
            bellObject.transform.SetParent(transform, false);
            bellSource = bellObject.AddComponent<AudioSource>();
            bellSource.playOnAwake = false;
            bellSource.spatialBlend = 1f;
            bellSource.minDistance = 4f;
            bellSource.maxDistance = 28f;
            bellSource.rolloffMode = AudioRolloffMode.Linear;
        }

        if (bellClip == null && generatedBellClip == null)
            generatedBellClip = CreateGeneratedBellClip();
    }

    private Material CreateRuntimeSpiritMaterial()
    {
        if (generatedMaterial != null)
            return generatedMaterial;

        Shader shader = Shader.Find("Universal Render Pipeline/Unlit");
        if (shader == null)
            shader = Shader.Find("Universal Render Pipeline/Lit");
        if (shader == null)
            shader = Shader.Find("Standard");

        generatedMaterial = new Material(shader)
        {
            name = "Spirit_Runtime_Material",
            renderQueue = 3000
        };

        Color color = new Color(0.45f, 0.9f, 1f, 0.55f);
        SetMaterialColor(generatedMaterial, "_BaseColor", color);
        SetMaterialColor(generatedMaterial, "_Color", color);
        SetMaterialFloat(generatedMaterial, "_Surface", 1f);
        SetMaterialFloat(generatedMaterial, "_Blend", 0f);
        SetMaterialFloat(generatedMaterial, "_AlphaClip", 0f);
        SetMaterialFloat(generatedMaterial, "_SrcBlend", 5f);
        SetMaterialFloat(generatedMaterial, "_DstBlend", 10f);
        SetMaterialFloat(generatedMaterial, "_ZWrite", 0f);
        generatedMaterial.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        generatedMaterial.EnableKeyword("_ALPHABLEND_ON");

        return generatedMaterial;
    }

    private AudioClip CreateGeneratedBellClip()
    {
        int sampleRate = 44100;
        float duration = 1.35f;
        int sampleCount = Mathf.CeilToInt(sampleRate * duration);
        float[] samples = new float[sampleCount];

        for (int i = 0; i < sampleCount; i++)
        {
            float time = (float)i / sampleRate;
            // The decay is floored at 0.05 seconds, so a zero setting still gives a finite
            // envelope.
            float envelope = Mathf.Exp(-time / Mathf.Max(0.05f, generatedBellDecay));
            float tone =
                Mathf.Sin(2f * Mathf.PI * 660f * time) * 0.54f +
                Mathf.Sin(2f * Mathf.PI * 990f * time) * 0.24f +
                Mathf.Sin(2f * Mathf.PI * 1320f * time) * 0.11f;
            samples[i] = tone * envelope * 0.42f;
        }

        AudioClip clip = AudioClip.Create("Generated_Spirit_Bell", sampleCount, 1, sampleRate, false);
        clip.SetData(samples, 0);
        return clip;
    }

    private static void SetMaterialColor(Material material, string propertyName, Color value)
    {
        if (material.HasProperty(propertyName))
            material.SetColor(propertyName, value);
    }

    private static void SetMaterialFloat(Material material, string propertyName, float value)
    {
        if (material.HasProperty(propertyName))
            material.SetFloat(propertyName, value);
    }

    private void CacheRenderers()
    {
        // Inactive renderers are included.
        renderers = spiritRoot != null
            ? spiritRoot.GetComponentsInChildren<Renderer>(true)
            : null;
    }

    private void OnDrawGizmosSelected()
    {
        Vector3 center = player != null ? player.position : transform.position;
        Gizmos.color = new Color(0.6f, 0.9f, 1f, 0.45f);

        if (spawnAroundPlayer)
        {
            DrawCircle(center, minDistanceFromPlayer);
            DrawCircle(center, maxDistanceFromPlayer);
        }
        else
        {
            Gizmos.DrawWireCube(center, new Vector3(areaSize.x, 0.1f, areaSize.y));
        }
    }

    private static void DrawCircle(Vector3 center, float radius)
    {
        // Forty segments of 9 degrees each, on the horizontal plane through center.
        const int segments = 40;
        Vector3 previous = center + new Vector3(radius, 0f, 0f);

        for (int i = 1; i <= segments; i++)
        {
            float angle = i / (float)segments * Mathf.PI * 2f;
            Vector3 next = center + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
            Gizmos.DrawLine(previous, next);
            previous = next;
        }
    }
}
