/*
 * Tracks loot effects on the player: ApplyLoot compounds the speed and jump multipliers, counts
 * beam charges or heals, and plays a pickup sound for each. Pressing G spends one charge to
 * sphere-cast a beam from the main camera and passes 999 to TakeHit on any DarkCreature struck.
 * For a short unscaled-time window it also draws a screen cross and a gizmo line as feedback.
 * References are re-resolved every frame, so a camera or health component that appears later is
 * picked up.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class PlayerLootInventory : MonoBehaviour
{
    [Header("Stacking Effects")]
    [Min(0f)] public float speedGainPerOrb = 0.004f;
    [Min(0f)] public float jumpGainPerOrb = 0.002f;
    [Min(0f)] public int healthPerOrb = 7;

    [Header("References")]
    public PlayerHealth playerHealth;
    public Camera playerCamera;
    public PlayerActionAudio actionAudio;

    [Header("Beam")]
    [Min(0.5f)] public float beamRange = 34f;
    [Min(0.01f)] public float beamRadius = 0.35f;
    public LayerMask beamMask = ~0;
    [Min(0f)] public float beamDebugDuration = 0.12f;

    [Header("Runtime")]
    [SerializeField] private int beamCharges;
    [SerializeField] private float speedMultiplier = 1f;
    [SerializeField] private float jumpMultiplier = 1f;

    private float beamDebugUntil;
    private Vector3 beamDebugStart;
    private Vector3 beamDebugEnd;

    public int BeamCharges => beamCharges;
    /// <summary>
    /// The value is floored at 0.01 so callers never get a zero or negative multiplier.
    /// </summary>
    public float SpeedMultiplier => Mathf.Max(0.01f, speedMultiplier);
    public float JumpMultiplier => Mathf.Max(0.01f, jumpMultiplier);

    private void Awake()
    {
        ResolveReferences();
    }

    private void Update()
    {
        // Camera.main can change or first appear after Awake, so the lookup runs every frame.
        ResolveReferences();
        if (WasBeamPressedThisFrame())
        {
            FireBeam();
        }
    }

    private void OnGUI()
    {
        // This is compared against unscaled time, so the feedback still expires while the game is
        // paused.
        if (Time.unscaledTime > beamDebugUntil)
        {
            return;
        }

        Color oldColor = GUI.color;
        GUI.color = new Color(1f, 0.86f, 0.28f, 0.18f);
        GUI.DrawTexture(new Rect(0f, Screen.height * 0.5f - 2f, Screen.width, 4f), Texture2D.whiteTexture);
        GUI.DrawTexture(new Rect(Screen.width * 0.5f - 2f, 0f, 4f, Screen.height), Texture2D.whiteTexture);
        GUI.color = oldColor;
    }

    private void OnDrawGizmos()
    {
        if (Time.unscaledTime > beamDebugUntil)
        {
            return;
        }

        Gizmos.color = new Color(1f, 0.8f, 0.2f, 0.65f);
        Gizmos.DrawLine(beamDebugStart, beamDebugEnd);
    }

    public void ApplyLoot(LootOrbType type)
    {
        switch (type)
        {
            case LootOrbType.Speed:
                // The gain is multiplicative, so it compounds: 100 speed orbs at 0.004 give about
                // 1.004^100 ≈ 1.49.
                speedMultiplier *= 1f + speedGainPerOrb;
                actionAudio?.PlayLootPickup(type);
                break;
            case LootOrbType.Jump:
                jumpMultiplier *= 1f + jumpGainPerOrb;
                actionAudio?.PlayLootPickup(type);
                break;
            case LootOrbType.BeamCharge:
                beamCharges++;
                actionAudio?.PlayLootPickup(type);
                break;
            case LootOrbType.Health:
                // A health component added after the last lookup is still found before healing.
                ResolveReferences();
                if (playerHealth != null)
                {
                    playerHealth.Heal(healthPerOrb);
                }
                actionAudio?.PlayLootPickup(type);
                break;
        }
    }

    private void FireBeam()
    {
        // With no charges, nothing is consumed and no sound plays.
        if (beamCharges <= 0)
        {
            return;
        }

        ResolveReferences();
        if (playerCamera == null)
        {
            return;
        }

        // The charge is spent only once a camera exists, and before the cast, so a miss still
        // costs it.
        beamCharges--;
        actionAudio?.PlayBeam();
        Ray ray = new Ray(playerCamera.transform.position, playerCamera.transform.forward);
        beamDebugStart = ray.origin;
        // The debug line always spans the full range, whether or not the cast hits something.
        beamDebugEnd = ray.origin + ray.direction * beamRange;
        beamDebugUntil = Time.unscaledTime + beamDebugDuration;
        if (!Physics.SphereCast(ray, beamRadius, out RaycastHit hit, beamRange, beamMask, QueryTriggerInteraction.Ignore))
        {
            return;
        }

        // The parent search lets a hit on any child collider count for the creature.
        DarkCreature creature = hit.collider != null ? hit.collider.GetComponentInParent<DarkCreature>() : null;
        if (creature != null)
        {
            creature.TakeHit(999);
        }
    }

    private void ResolveReferences()
    {
        if (playerHealth == null)
        {
            playerHealth = GetComponent<PlayerHealth>();
        }

        if (playerCamera == null)
        {
            playerCamera = Camera.main;
        }

        if (actionAudio == null)
        {
            actionAudio = GetComponent<PlayerActionAudio>();
        }
    }

    private static bool WasBeamPressedThisFrame()
    {
        return UnityEngine.InputSystem.Keyboard.current != null && UnityEngine.InputSystem.Keyboard.current.gKey.wasPressedThisFrame;
    }
}
