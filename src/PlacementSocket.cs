/*
 * Holds at most one PuzzleCarryable at a snap point. CanAccept checks that the socket is empty,
 * that the item matches the optional required item, and that the item is within placementRadius of
 * the snap position. TryPlace records the item and hands it to the item's PlaceOn, and Remove
 * clears it. Loose items resting in the socket's trigger are placed automatically, and the events
 * fire on each placement and removal.
 */
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public sealed class PlacementSocket : MonoBehaviour
{
    [Header("Target")]
    public PuzzleCarryable requiredItem;
    public Transform snapPoint;
    [Min(0.05f)] public float placementRadius = 0.65f;
    public bool lockPlacedItem = true;

    [Header("Events")]
    public UnityEvent onPlaced;
    public UnityEvent onRemoved;

    public PuzzleCarryable PlacedItem { get; private set; }
    public bool IsOccupied => PlacedItem != null;
    /// <summary>
    /// With no required item, any placed item counts as solved.
    /// </summary>
    public bool IsSolved => PlacedItem != null && (requiredItem == null || PlacedItem == requiredItem);
    public Vector3 SnapPosition => snapPoint != null ? snapPoint.position : transform.position;

    public bool CanAccept(PuzzleCarryable item)
    {
        if (item == null || IsOccupied)
        {
            return false;
        }

        if (requiredItem != null && item != requiredItem)
        {
            return false;
        }

        return Vector3.Distance(item.transform.position, SnapPosition) <= placementRadius;
    }

    public bool TryPlace(PuzzleCarryable item)
    {
        if (!CanAccept(item))
        {
            return false;
        }

        // This is set before PlaceOn runs, so the socket already reports occupied during that
        // call.
        PlacedItem = item;
        item.PlaceOn(this, snapPoint, lockPlacedItem);
        onPlaced?.Invoke();
        return true;
    }

    public void Remove(PuzzleCarryable item)
    {
        // A mismatched item is ignored, so only the current occupant can clear the socket and fire
        // onRemoved.
        if (PlacedItem != item)
        {
            return;
        }

        PlacedItem = null;
        onRemoved?.Invoke();
    }

    private void OnTriggerEnter(Collider other)
    {
        TryAutoPlace(other);
    }

    /// <summary>
    /// Retrying on stay places an item that entered the trigger while held or outside
    /// placementRadius, once it is released or moves close enough.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        TryAutoPlace(other);
    }

    private void TryAutoPlace(Collider other)
    {
        if (IsOccupied)
        {
            return;
        }

        PuzzleCarryable item = other.GetComponentInParent<PuzzleCarryable>();
        // Held or already placed items are skipped, so auto-placement applies only to items left
        // lying in the trigger.
        if (item == null || item.IsHeld || item.IsPlaced)
        {
            return;
        }

        TryPlace(item);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = IsSolved ? Color.green : new Color(0.9f, 0.75f, 0.25f, 1f);
        Gizmos.DrawWireSphere(SnapPosition, placementRadius);
    }
}
