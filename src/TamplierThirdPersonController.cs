using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The player's first-person controller: mouse look, walk, sprint, crouch, jump, sliding on steep
/// ground and ledge hanging. It moves its own transform and finds ground and walls with Physics
/// queries, so no CharacterController or Rigidbody is needed; the transform is the player's feet.
/// </summary>
[DisallowMultipleComponent]
public sealed class TamplierThirdPersonController : MonoBehaviour
{
    private const float BodyHeight = 1.8f;
    private const float DefaultBodyRadius = 0.35f;

    [Header("References")]
    public Transform cameraTransform;
    public PlayerLootInventory lootInventory;
    public PlayerActionAudio actionAudio;

    [Header("Look")]
    [Tooltip("Degrees per pixel of mouse delta; TamplierPauseMenu writes its saved setting here.")]
    [Range(0.01f, 1f)] public float mouseSensitivity = 0.085f;
    [Range(0f, 89f)] public float maxLookUp = 85f;
    [Range(0f, 89f)] public float maxLookDown = 85f;

    [Header("Movement")]
    [Min(0f)] public float walkSpeed = 3.4f;
    [Min(0f)] public float sprintSpeed = 6f;
    [Min(0f)] public float crouchSpeed = 1.7f;
    [Min(0.1f)] public float acceleration = 14f;

    [Header("Crouch")]
    [Min(0f)] public float crouchCameraDrop = 0.6f;
    [Min(0.1f)] public float cameraHeightSharpness = 10f;

    [Header("Jump And Gravity")]
    [Min(0f)] public float jumpHeight = 1.1f;
    [Min(0f)] public float gravity = 22f;

    [Header("Ground")]
    [Tooltip("Also used for walls and ceilings; a mask of zero (Nothing) means the default raycast layers.")]
    public LayerMask groundMask = ~0;
    [Min(0.01f)] public float groundCheckDistance = 0.08f;
    [Min(0f)] public float groundSnapDistance = 0.3f;
    [Min(0f)] public float stepHeight = 0.3f;
    [Range(0f, 89f)] public float slopeLimit = 45f;
    [Min(0f)] public float slideSpeed = 5f;

    [Header("Walls")]
    [Min(0f)] public float kneeHeight = 0.65f;
    [Min(0f)] public float chestHeight = 1.3f;
    [Min(0.001f)] public float skinWidth = 0.04f;

    [Header("Ledges")]
    [Min(0f)] public float ledgeReach = 1f;
    [Min(0f)] public float ledgeMinHeight = 1f;
    [Min(0f)] public float ledgeMaxHeight = 2.6f;
    [Min(0f)] public float regrabCooldown = 0.35f;

    private readonly RaycastHit[] castHits = new RaycastHit[16];
    private float bodyRadius = DefaultBodyRadius;
    private float yaw;
    private float pitch;
    private float standingCameraHeight;
    private Vector3 planarVelocity;
    private float verticalVelocity;
    private Vector3 groundNormal = Vector3.up;
    private Vector2 moveInput;
    private bool inputBlocked;
    private bool sprintHeld;
    private bool crouchHeld;
    private bool jumpPressed;
    private bool climbPressed;
    private bool letGoPressed;
    private LedgeGrabPoint grabbedLedge;
    private Vector3 climbFrom;
    private Vector3 climbTo;
    private float climbElapsed;
    private float climbTime;
    private float nextGrabTime;

    public bool IsGrounded { get; private set; }
    public bool IsSliding { get; private set; }
    public bool IsCrouching { get; private set; }
    public bool IsSprinting { get; private set; }
    public bool IsLedgeHanging { get; private set; }
    public bool IsLedgeClimbing { get; private set; }
    /// <summary>
    /// Horizontal distance actually moved per second, so walking into a wall reads as standing.
    /// </summary>
    public float PlanarSpeed { get; private set; }
    public Vector2 LastLookInput { get; private set; }

    /// <summary>
    /// Measured against the boosted sprint speed, so loot speed orbs never push it past 1.
    /// </summary>
    public float NormalizedMoveSpeed => Mathf.Clamp01(PlanarSpeed / Mathf.Max(0.01f, sprintSpeed * SpeedMultiplier));

    private float SpeedMultiplier => lootInventory != null ? lootInventory.SpeedMultiplier : 1f;
    private float JumpMultiplier => lootInventory != null ? lootInventory.JumpMultiplier : 1f;
    private float ProbeRadius => bodyRadius * 0.9f;
    private int QueryMask => groundMask.value != 0 ? groundMask.value : Physics.DefaultRaycastLayers;

    private void Awake()
    {
        EnsureCollider();
        ResolveReferences();
        if (cameraTransform != null)
        {
            // The scene places the camera before Awake, so its standing height and pitch are read once.
            standingCameraHeight = cameraTransform.localPosition.y;
            float startPitch = cameraTransform.localEulerAngles.x;
            // Euler angles come back as 0..360; a camera tilted up must read as negative pitch.
            pitch = startPitch > 180f ? startPitch - 360f : startPitch;
        }

        // Only yaw lives on the body; pitch belongs to the camera, so any tilt on the root is dropped.
        yaw = transform.eulerAngles.y;
        transform.rotation = Quaternion.Euler(0f, yaw, 0f);

        // Checked once here so a player spawned under a ledge is not counted as airborne and
        // grabbed on the first frame.
        IsGrounded = ProbeGround(transform.position, groundCheckDistance, out _, out groundNormal);
    }

    private void OnDisable()
    {
        // Disabled for the credits: the readouts drop to rest so footsteps and hand bob stop too.
        PlanarSpeed = 0f;
        IsSprinting = false;
        LastLookInput = Vector2.zero;
        planarVelocity = Vector3.zero;
        verticalVelocity = 0f;
    }

    private void Update()
    {
        ResolveReferences();
        float deltaTime = Time.deltaTime;
        ReadInput();

        if (IsLedgeClimbing)
            UpdateClimb(deltaTime);
        else if (IsLedgeHanging)
            UpdateHang();
        else if (!IsGrounded && Time.time >= nextGrabTime)
            TryGrabLedge();

        UpdateLook();
        if (!IsLedgeHanging && !IsLedgeClimbing)
        {
            UpdateGround();
            UpdateMovement(deltaTime);
        }

        UpdateCameraHeight(deltaTime);
    }

    private void ReadInput()
    {
        // While paused or reading a dialogue the keys and mouse belong to the menu, so input reads
        // as nothing; gravity and an ongoing climb still run.
        inputBlocked = TamplierPauseMenu.IsPaused || (TamplierHUD.Instance != null && TamplierHUD.Instance.IsDialogueOpen);
        Keyboard keyboard = inputBlocked ? null : Keyboard.current;
        Mouse mouse = inputBlocked ? null : Mouse.current;
        LastLookInput = mouse != null ? mouse.delta.ReadValue() : Vector2.zero;

        moveInput = Vector2.zero;
        sprintHeld = crouchHeld = jumpPressed = climbPressed = letGoPressed = false;
        if (keyboard == null)
            return;

        moveInput = new Vector2(
            (keyboard.dKey.isPressed ? 1f : 0f) - (keyboard.aKey.isPressed ? 1f : 0f),
            (keyboard.wKey.isPressed ? 1f : 0f) - (keyboard.sKey.isPressed ? 1f : 0f));
        sprintHeld = keyboard.leftShiftKey.isPressed;
        crouchHeld = keyboard.leftCtrlKey.isPressed || keyboard.cKey.isPressed;
        jumpPressed = keyboard.spaceKey.wasPressedThisFrame;
        // Fresh presses only, so W held through the jump does not climb the instant the hands
        // catch the ledge.
        climbPressed = jumpPressed || keyboard.wKey.wasPressedThisFrame;
        letGoPressed = keyboard.sKey.wasPressedThisFrame || keyboard.leftCtrlKey.wasPressedThisFrame;
    }

    private void UpdateLook()
    {
        yaw = (yaw + LastLookInput.x * mouseSensitivity) % 360f;
        transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        if (cameraTransform == null)
            return;

        // Mouse up is positive delta but negative pitch, since positive X rotation looks down.
        pitch = Mathf.Clamp(pitch - LastLookInput.y * mouseSensitivity, -maxLookUp, maxLookDown);
        cameraTransform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
    }

    private void UpdateGround()
    {
        IsSliding = false;
        groundNormal = Vector3.up;
        // Rising from a jump is never grounded, or the probe would cancel the jump on its first
        // frame.
        if (verticalVelocity > 0f)
        {
            IsGrounded = false;
            return;
        }

        IsGrounded = ProbeGround(transform.position, groundCheckDistance, out _, out groundNormal);
        IsSliding = IsGrounded && !IsWalkable(groundNormal);
    }

    private void UpdateMovement(float deltaTime)
    {
        // A crouch held when a dialogue opens is kept, so the view does not pop up while reading.
        IsCrouching = inputBlocked ? IsCrouching : crouchHeld;
        bool hasInput = moveInput.sqrMagnitude > 0.01f;
        float speed = IsCrouching ? crouchSpeed : sprintHeld ? sprintSpeed : walkSpeed;
        Vector3 wish = transform.forward * moveInput.y + transform.right * moveInput.x;
        // Normalized so diagonals are not faster than straight lines.
        wish = (wish.sqrMagnitude > 1f ? wish.normalized : wish) * (speed * SpeedMultiplier);
        if (IsSliding)
        {
            // On steep ground walking is ignored and the body is carried down the fall line.
            Vector3 downhill = Vector3.ProjectOnPlane(Vector3.down, groundNormal);
            downhill.y = 0f;
            wish = downhill.sqrMagnitude > 0.0001f ? downhill.normalized * slideSpeed : Vector3.zero;
        }

        // Frame-rate independent smoothing toward the wished velocity.
        planarVelocity = Vector3.Lerp(planarVelocity, wish, 1f - Mathf.Exp(-acceleration * deltaTime));

        if (jumpPressed && IsGrounded)
        {
            // v = sqrt(2gh) reaches exactly the boosted height at the apex.
            verticalVelocity = Mathf.Sqrt(2f * gravity * jumpHeight * JumpMultiplier);
            IsGrounded = false;
            IsSliding = false;
            if (actionAudio != null)
                actionAudio.PlayJump();
        }

        Vector3 start = transform.position;
        MoveHorizontal(planarVelocity * deltaTime);
        MoveVertical(deltaTime);

        Vector3 moved = transform.position - start;
        moved.y = 0f;
        PlanarSpeed = deltaTime > 0f ? moved.magnitude / deltaTime : 0f;
        IsSprinting = sprintHeld && hasInput && !IsCrouching && !IsSliding && PlanarSpeed > 0.1f;
    }

    private void MoveHorizontal(Vector3 delta)
    {
        Vector3 moved = Vector3.zero;
        // A second pass slides the leftover along the wall, so brushing a wall at an angle does
        // not stop the player dead.
        for (int pass = 0; pass < 2 && delta.sqrMagnitude > 0.000001f; pass++)
        {
            float distance = delta.magnitude;
            Vector3 direction = delta / distance;
            if (!CastBody(transform.position + moved, direction, distance + skinWidth, out RaycastHit hit))
            {
                moved += delta;
                break;
            }

            float allowed = Mathf.Max(0f, hit.distance - skinWidth);
            moved += direction * allowed;
            Vector3 wallNormal = hit.normal;
            wallNormal.y = 0f;
            if (wallNormal.sqrMagnitude < 0.0001f)
                break;

            delta = Vector3.ProjectOnPlane(direction * (distance - allowed), wallNormal.normalized);
        }

        transform.position += moved;
    }

    private void MoveVertical(float deltaTime)
    {
        if (IsGrounded)
        {
            // Keeps the feet on ramps and steps going down; a drop deeper than the snap distance
            // turns into a fall.
            if (ProbeGround(transform.position, groundSnapDistance, out float gap, out _))
            {
                transform.position += Vector3.down * gap;
                verticalVelocity = 0f;
                return;
            }

            IsGrounded = false;
            IsSliding = false;
        }

        float previousVelocity = verticalVelocity;
        verticalVelocity -= gravity * deltaTime;
        // The average of the two velocities traces the exact parabola, so jumps reach jumpHeight.
        float step = (previousVelocity + verticalVelocity) * 0.5f * deltaTime;
        if (step > 0f)
        {
            // A head cast ends a jump under a low ceiling instead of passing through it.
            Vector3 head = transform.position + Vector3.up * (BodyHeight - ProbeRadius);
            if (CastNearest(head, Vector3.up, step + skinWidth, false, out RaycastHit ceiling))
            {
                step = Mathf.Max(0f, ceiling.distance - skinWidth);
                verticalVelocity = 0f;
            }

            transform.position += Vector3.up * step;
            return;
        }

        // The probe reaches as far as this frame's fall, so a fast fall cannot tunnel through thin
        // ground.
        if (ProbeGround(transform.position, -step, out float landGap, out Vector3 landNormal))
        {
            transform.position += Vector3.down * landGap;
            verticalVelocity = 0f;
            IsGrounded = true;
            groundNormal = landNormal;
            return;
        }

        transform.position += Vector3.up * step;
    }

    private void TryGrabLedge()
    {
        // There are few ledges in a level, so a scene search on airborne frames is cheap enough.
        LedgeGrabPoint[] ledges = FindObjectsByType<LedgeGrabPoint>();
        Vector3 feet = transform.position;
        LedgeGrabPoint best = null;
        float bestDistance = ledgeReach;
        for (int i = 0; i < ledges.Length; i++)
        {
            LedgeGrabPoint ledge = ledges[i];
            if (ledge == null)
                continue;

            Vector3 offset = ledge.transform.position - feet;
            // Only edges between chest height and the raised fingertips are within the hands' reach.
            if (offset.y < ledgeMinHeight || offset.y > ledgeMaxHeight)
                continue;

            offset.y = 0f;
            float distance = offset.magnitude;
            if (distance <= bestDistance && ledge.CanGrabFrom(feet, transform.forward))
            {
                best = ledge;
                bestDistance = distance;
            }
        }

        if (best == null)
            return;

        grabbedLedge = best;
        IsLedgeHanging = true;
        IsGrounded = false;
        IsSliding = false;
        IsCrouching = false;
        IsSprinting = false;
        PlanarSpeed = 0f;
        planarVelocity = Vector3.zero;
        verticalVelocity = 0f;
        transform.position = best.HangPosition;
        transform.rotation = best.HangRotation;
        yaw = transform.eulerAngles.y;
    }

    private void UpdateHang()
    {
        // Re-read each frame so a ledge on a moving object carries the player along.
        transform.position = grabbedLedge.HangPosition;
        if (climbPressed)
        {
            climbFrom = transform.position;
            climbTo = grabbedLedge.StandPosition;
            climbTime = Mathf.Max(0.05f, grabbedLedge.climbDuration);
            climbElapsed = 0f;
            IsLedgeHanging = false;
            IsLedgeClimbing = true;
        }
        else if (letGoPressed)
            ReleaseLedge();
    }

    private void UpdateClimb(float deltaTime)
    {
        climbElapsed += deltaTime;
        float t = Mathf.Clamp01(climbElapsed / climbTime);
        // Height leads and the inward step trails, so the body rises over the lip instead of
        // cutting through the edge.
        Vector3 position = Vector3.Lerp(climbFrom, climbTo, t * t);
        position.y = Mathf.Lerp(climbFrom.y, climbTo.y, Mathf.Sin(t * Mathf.PI * 0.5f));
        transform.position = position;
        if (t < 1f)
            return;

        IsLedgeClimbing = false;
        IsGrounded = true;
        grabbedLedge = null;
        verticalVelocity = 0f;
        nextGrabTime = Time.time + regrabCooldown;
    }

    private void ReleaseLedge()
    {
        IsLedgeHanging = false;
        grabbedLedge = null;
        verticalVelocity = 0f;
        // Without the cool-down the same ledge would be grabbed again on the next frame.
        nextGrabTime = Time.time + regrabCooldown;
    }

    private void UpdateCameraHeight(float deltaTime)
    {
        if (cameraTransform == null)
            return;

        float target = standingCameraHeight - (IsCrouching ? crouchCameraDrop : 0f);
        Vector3 local = cameraTransform.localPosition;
        local.y = Mathf.Lerp(local.y, target, 1f - Mathf.Exp(-cameraHeightSharpness * deltaTime));
        cameraTransform.localPosition = local;
    }

    /// <summary>
    /// Casts down from stepHeight above the feet, so a step or rising ramp is found and climbed;
    /// gap is how far the ground lies below the feet (negative when above them).
    /// </summary>
    private bool ProbeGround(Vector3 feet, float below, out float gap, out Vector3 normal)
    {
        gap = 0f;
        normal = Vector3.up;
        Vector3 origin = feet + Vector3.up * (stepHeight + ProbeRadius);
        if (!CastNearest(origin, Vector3.down, stepHeight + below, false, out RaycastHit hit))
            return false;

        gap = hit.distance - stepHeight;
        normal = hit.normal;
        // A sphere resting on an edge reports a slanted normal; a ray at the contact reads the face
        // itself, so stair edges do not count as steep.
        if (!IsWalkable(normal)
            && Physics.Raycast(hit.point + Vector3.up * 0.1f, Vector3.down, out RaycastHit face, 0.2f, QueryMask, QueryTriggerInteraction.Ignore)
            && !face.collider.transform.IsChildOf(transform))
        {
            normal = face.normal;
        }

        return true;
    }

    /// <summary>
    /// Sweeps at knee and chest height; walkable slopes are skipped so ramps are climbed, not
    /// treated as walls.
    /// </summary>
    private bool CastBody(Vector3 feet, Vector3 direction, float distance, out RaycastHit nearest)
    {
        bool lowHit = CastNearest(feet + Vector3.up * kneeHeight, direction, distance, true, out RaycastHit low);
        bool highHit = CastNearest(feet + Vector3.up * chestHeight, direction, distance, true, out RaycastHit high);
        nearest = lowHit && (!highHit || low.distance <= high.distance) ? low : high;
        return lowHit || highHit;
    }

    private bool CastNearest(Vector3 origin, Vector3 direction, float distance, bool skipWalkable, out RaycastHit nearest)
    {
        nearest = default;
        bool found = false;
        float bestDistance = float.PositiveInfinity;
        int count = Physics.SphereCastNonAlloc(origin, ProbeRadius, direction, castHits, distance, QueryMask, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < count; i++)
        {
            RaycastHit hit = castHits[i];
            // Own capsule, camera and hands would block every cast; a zero distance means the cast
            // started inside that collider and carries no usable point.
            if (hit.collider == null || hit.collider.transform.IsChildOf(transform) || hit.distance <= 0f)
                continue;

            if (skipWalkable && IsWalkable(hit.normal))
                continue;

            if (hit.distance < bestDistance)
            {
                bestDistance = hit.distance;
                nearest = hit;
                found = true;
            }
        }

        return found;
    }

    private bool IsWalkable(Vector3 normal)
    {
        // Normals are unit length, so their height is the cosine of the slope angle.
        return normal.y >= Mathf.Cos(slopeLimit * Mathf.Deg2Rad);
    }

    private void ResolveReferences()
    {
        if (cameraTransform == null)
        {
            Camera childCamera = GetComponentInChildren<Camera>();
            if (childCamera != null)
                cameraTransform = childCamera.transform;
        }

        if (lootInventory == null)
            lootInventory = GetComponent<PlayerLootInventory>();

        if (actionAudio == null)
            actionAudio = GetComponent<PlayerActionAudio>();
    }

    private void EnsureCollider()
    {
        // Only this object is checked: the hands rig's box primitives keep their colliders until
        // their deferred Destroy and must not stand in for the body.
        Collider existing = GetComponent<Collider>();
        CapsuleCollider capsule = existing as CapsuleCollider;
        if (existing == null)
        {
            capsule = gameObject.AddComponent<CapsuleCollider>();
            // A 1.8 tall capsule centred at 0.9 spans from the pivot up, so the pivot sits at the
            // feet.
            capsule.height = BodyHeight;
            capsule.radius = DefaultBodyRadius;
            capsule.center = new Vector3(0f, BodyHeight * 0.5f, 0f);
        }

        bodyRadius = capsule != null ? Mathf.Max(0.05f, capsule.radius) : DefaultBodyRadius;
    }
}
