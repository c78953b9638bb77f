/*
 * Lets the player carry one PuzzleCarryable at a time. Each frame it refreshes references and the
 * HUD prompt, then handles input. Q drops the held item, and F places it in the nearest accepting
 * PlacementSocket, or drops it if no socket takes it. With empty hands, F picks up the item under
 * the camera's aim, or failing that the best-scored item nearby. heldItem is the only carry state,
 * and it is set or cleared only after the item's PickUp, the socket's TryPlace or the item's Drop
 * has run.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class PlayerPickupInteractor : MonoBehaviour
{
    [Header("Pickup")]
    [Min(0.2f)] public float pickupRange = 2.6f;
    [Min(0.05f)] public float pickupRadius = 0.35f;
    public LayerMask pickupMask = ~0;

    [Header("Placement")]
    [Min(0.2f)] public float placementRange = 2.2f;

    [Header("Input")]
    public KeyCode pickupOrPlaceKey = KeyCode.F;
    public KeyCode dropKey = KeyCode.Q;

    [Header("References")]
    public Transform holdPoint;
    public Camera playerCamera;
    public PlayerActionAudio actionAudio;
    public TamplierHUD hud;

    [Header("Prompts")]
    public bool showPrompts = true;
    public string pickupPromptText = "F - поднять";
    public string placePromptText = "F - поставить";
    public string dropPromptText = "Q - бросить";

    /// <summary>
    /// This buffer is reused by the overlap query, and any colliders beyond 32 in range are not
    /// considered.
    /// </summary>
    private readonly Collider[] overlapBuffer = new Collider[32];
    private PuzzleCarryable heldItem;

    public PuzzleCarryable HeldItem => heldItem;

    private void Awake()
    {
        if (playerCamera == null)
        {
            playerCamera = Camera.main;
        }

        if (actionAudio == null)
        {
            actionAudio = GetComponent<PlayerActionAudio>();
        }

        if (hud == null)
        {
            hud = TamplierHUD.Instance;
        }
    }

    private void Update()
    {
        ResolveRuntimeReferences();
        UpdatePrompt();

        // Dropping is checked first and ends the frame, so a frame with both keys pressed only
        // drops.
        if (WasPressedThisFrame(dropKey) && heldItem != null)
        {
            DropHeldItem();
            return;
        }

        if (!WasPressedThisFrame(pickupOrPlaceKey))
        {
            return;
        }

        if (heldItem != null)
        {
            // A failed placement falls back to dropping, so F never leaves the item held.
            if (!TryPlaceHeldItem())
            {
                DropHeldItem();
            }

            return;
        }

        TryPickUpNearestItem();
    }

    private void ResolveRuntimeReferences()
    {
        if (playerCamera == null)
        {
            playerCamera = Camera.main;
        }

        if (actionAudio == null)
        {
            actionAudio = GetComponent<PlayerActionAudio>();
        }

        if (hud == null)
        {
            hud = TamplierHUD.Instance;
        }
    }

    private void UpdatePrompt()
    {
        if (!showPrompts || hud == null || hud.IsDialogueOpen)
        {
            return;
        }

        if (heldItem != null)
        {
            PlacementSocket socket = FindNearestSocket(heldItem);
            // The place prompt appears only when FindNearestSocket returns a socket that would
            // accept the item right now.
            hud.ShowPrompt(socket != null ? placePromptText : dropPromptText);
            return;
        }

        if (FindLookedAtCarryable() != null)
        {
            hud.ShowPrompt(pickupPromptText);
        }
    }

    private void TryPickUpNearestItem()
    {
        PuzzleCarryable item = FindNearestCarryable();
        if (item == null)
        {
            return;
        }

        Transform attach = holdPoint != null ? holdPoint : transform;
        // heldItem is set only if the item agrees to be picked up, so a refused pickup leaves the
        // hands empty.
        if (item.PickUp(attach))
        {
            heldItem = item;
            actionAudio?.PlayPickup();
        }
    }

    private PuzzleCarryable FindNearestCarryable()
    {
        PuzzleCarryable looked = FindLookedAtCarryable();
        if (looked != null)
        {
            return looked;
        }

        // The fallback search is centred one unit above the player's pivot.
        Vector3 origin = transform.position + Vector3.up;
        int count = Physics.OverlapSphereNonAlloc(origin, pickupRange, overlapBuffer, pickupMask, QueryTriggerInteraction.Ignore);

        PuzzleCarryable best = null;
        float bestScore = float.PositiveInfinity;
        for (int i = 0; i < count; i++)
        {
            PuzzleCarryable item = overlapBuffer[i].GetComponentInParent<PuzzleCarryable>();
            if (item == null || !item.CanBePickedUp)
            {
                continue;
            }

            Vector3 toItem = item.transform.position - origin;
            // Scores favour near items in front: an item 1 m straight ahead scores 1 + 0 = 1, and
            // one 0.5 m to the side scores 0.25 + 3 = 3.25. An item 1.5 m behind scores 2.25 + 3 =
            // 5.25, because a negative dot clamps to zero.
            float forwardPenalty = 1f - Mathf.Clamp01(Vector3.Dot(transform.forward, toItem.normalized));
            float score = toItem.sqrMagnitude + forwardPenalty * 3f;
            if (score < bestScore)
            {
                best = item;
                bestScore = score;
            }
        }

        return best;
    }

    private PuzzleCarryable FindLookedAtCarryable()
    {
        // Without a camera, the aim falls back to the body's forward direction from one unit above
        // the pivot.
        Vector3 origin = playerCamera != null ? playerCamera.transform.position : transform.position + Vector3.up;
        Vector3 direction = playerCamera != null ? playerCamera.transform.forward : transform.forward;

        // Triggers are ignored, so only an item's solid colliders can be aimed at.
        if (Physics.SphereCast(origin, pickupRadius, direction, out RaycastHit hit, pickupRange, pickupMask, QueryTriggerInteraction.Ignore))
        {
            PuzzleCarryable item = hit.collider.GetComponentInParent<PuzzleCarryable>();
            if (item != null && item.CanBePickedUp)
            {
                return item;
            }
        }

        return null;
    }

    private bool TryPlaceHeldItem()
    {
        PuzzleCarryable item = heldItem;
        PlacementSocket socket = FindNearestSocket(item);
        if (socket == null || !socket.TryPlace(item))
        {
            return false;
        }

        heldItem = null;
        actionAudio?.PlayPlace();
        return true;
    }

    private PlacementSocket FindNearestSocket(PuzzleCarryable itemToPlace)
    {
        PlacementSocket[] sockets = FindObjectsByType<PlacementSocket>();
        PlacementSocket best = null;
        float bestDistance = float.PositiveInfinity;
        Vector3 itemPosition = itemToPlace.transform.position;

        for (int i = 0; i < sockets.Length; i++)
        {
            PlacementSocket socket = sockets[i];
            if (socket == null || !socket.CanAccept(itemToPlace))
            {
                continue;
            }

            float distance = Vector3.Distance(itemPosition, socket.SnapPosition);
            // CanAccept already required the item to be within the socket's placementRadius, and
            // the socket must also be within placementRange. With the defaults of 0.65 and 2.2,
            // the tighter 0.65 decides.
            if (distance > placementRange || distance >= bestDistance)
            {
                continue;
            }

            best = socket;
            bestDistance = distance;
        }

        return best;
    }

    private void DropHeldItem()
    {
        if (heldItem == null)
        {
            return;
        }

        // The item is dropped along the camera's look direction when a camera exists.
        Vector3 forward = playerCamera != null ? playerCamera.transform.forward : transform.forward;
        heldItem.Drop(forward);
        heldItem = null;
        actionAudio?.PlayDrop();
    }

    private static bool WasPressedThisFrame(KeyCode key)
    {
        if (UnityEngine.InputSystem.Keyboard.current == null)
        {
            return false;
        }

        switch (key)
        {
            case KeyCode.F:
                return UnityEngine.InputSystem.Keyboard.current.fKey.wasPressedThisFrame;
            case KeyCode.E:
                return UnityEngine.InputSystem.Keyboard.current.eKey.wasPressedThisFrame;
            case KeyCode.Q:
                return UnityEngine.InputSystem.Keyboard.current.qKey.wasPressedThisFrame;
            case KeyCode.Space:
                return UnityEngine.InputSystem.Keyboard.current.spaceKey.wasPressedThisFrame;
            default:
                return false;
        }
    }
}
