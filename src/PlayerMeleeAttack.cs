/*
 * Handles the player's melee attack: on a press it starts a cooldown, triggers the hands rig
 * animation and the attack sound, and then sweeps a sphere forward from the camera. Among the
 * creatures the sweep touches, only the nearest one that is not part of the player takes damage.
 * The animation and sound play whether or not anything is hit.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[DisallowMultipleComponent]
public sealed class PlayerMeleeAttack : MonoBehaviour
{
    [Header("References")]
    public Camera playerCamera;
    public FirstPersonHandsRig handsRig;
    public PlayerActionAudio actionAudio;

    [Header("Attack")]
    [Min(0.1f)] public float attackRange = 2.35f;
    [Min(0.05f)] public float attackRadius = 0.38f;
    [Min(0.05f)] public float attackCooldown = 0.58f;
    [Min(1)] public int hitDamage = 1;
    public LayerMask hitMask = ~0;

    [Header("Input")]
    public KeyCode attackKey = KeyCode.Mouse0;

    /// <summary>
    /// A reused buffer, so each attack allocates nothing; the sweep reports at most 12 hits.
    /// </summary>
    private readonly RaycastHit[] hits = new RaycastHit[12];
    private float nextAttackTime;

    private void Awake()
    {
        ResolveReferences();
    }

    private void Update()
    {
        ResolveReferences();
        if (!WasAttackPressedThisFrame() || Time.time < nextAttackTime)
        {
            return;
        }

        // The cooldown starts on the press, not on a hit, so a missed swing also waits the full
        // attackCooldown.
        nextAttackTime = Time.time + attackCooldown;
        handsRig?.TriggerAttack();
        actionAudio?.PlayAttack();
        TryHit();
    }

    private void TryHit()
    {
        Transform rayOrigin = playerCamera != null ? playerCamera.transform : transform;
        Vector3 origin = rayOrigin.position;
        Vector3 direction = rayOrigin.forward;
        int count = Physics.SphereCastNonAlloc(origin, attackRadius, direction, hits, attackRange, hitMask, QueryTriggerInteraction.Ignore);
        DarkCreature nearest = null;
        float nearestDistance = float.PositiveInfinity;
        for (int i = 0; i < count; i++)
        {
            RaycastHit hit = hits[i];
            // Clearing the entry drops the references this attack held, so the reused buffer does
            // not keep colliders from the last attack.
            hits[i] = default;
            // Skips the player's own colliders so the sweep, which starts inside the player,
            // cannot hit the attacker.
            if (hit.collider == null || hit.transform == transform || hit.transform.IsChildOf(transform))
            {
                continue;
            }

            // The creature can sit on a parent of the hit collider. Hits are not sorted by
            // distance, so the loop keeps the smallest distance itself.
            DarkCreature creature = hit.collider.GetComponentInParent<DarkCreature>();
            if (creature == null || hit.distance >= nearestDistance)
            {
                continue;
            }

            nearest = creature;
            nearestDistance = hit.distance;
        }

        if (nearest != null)
        {
            nearest.TakeHit(hitDamage);
        }
    }

    private void ResolveReferences()
    {
        if (playerCamera == null)
        {
            // Camera.main is looked up again each frame while no camera is assigned, so a camera
            // that appears later is picked up.
            playerCamera = Camera.main;
        }

        if (handsRig == null)
        {
            handsRig = GetComponentInChildren<FirstPersonHandsRig>(true);
            if (handsRig == null && playerCamera != null)
            {
                handsRig = playerCamera.GetComponentInChildren<FirstPersonHandsRig>(true);
            }
        }

        if (actionAudio == null)
        {
            actionAudio = GetComponent<PlayerActionAudio>();
        }
    }

    private bool WasAttackPressedThisFrame()
    {
        if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
        {
            return true;
        }

        // The left mouse button always attacks; the F key counts only when attackKey is set to F.
        return Keyboard.current != null && Keyboard.current.fKey.wasPressedThisFrame && attackKey == KeyCode.F;
    }

    private void OnDrawGizmosSelected()
    {
        Transform rayOrigin = playerCamera != null ? playerCamera.transform : transform;
        Gizmos.color = new Color(0.85f, 0.1f, 0.08f, 0.55f);
        // Draws the sphere at the far end of the sweep, which is the furthest point the attack
        // reaches.
        Gizmos.DrawWireSphere(rayOrigin.position + rayOrigin.forward * attackRange, attackRadius);
    }
}
