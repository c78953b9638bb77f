using UnityEngine;

/// <summary>
/// Component that can be carried on a hold point, dropped with an impulse, or snapped into a
/// PlacementSocket; only one of held and placed is true at a time.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Collider))]
public sealed class PuzzleCarryable : MonoBehaviour
{
    [Header("Carry")]
    public bool canBePickedUp = true;
    public bool canBePickedUpWhenPlaced;
    public Vector3 heldLocalPosition = new Vector3(0f, -0.15f, 0.65f);
    public Vector3 heldLocalEulerAngles;

    [Header("Drop")]
    [Min(0f)]
    public float dropForwardImpulse = 0.75f;
    [Min(0f)]
    public float dropUpImpulse = 0.15f;

    private Rigidbody body;
    private Collider[] colliders;
    private bool[] colliderTriggerStates;
    private bool wasKinematic;
    private bool usedGravity;
    private Transform originalParent;

    public bool IsHeld { get; private set; }
    public bool IsPlaced { get; private set; }
    public PlacementSocket CurrentSocket { get; private set; }

    /// <summary>
    /// A placed object can only be taken back out when canBePickedUpWhenPlaced is set; a held one
    /// can never be picked up twice.
    /// </summary>
    public bool CanBePickedUp => canBePickedUp && !IsHeld && (!IsPlaced || canBePickedUpWhenPlaced);

    private void Awake()
    {
        body = GetComponent<Rigidbody>();
        // The body's own state until a pickup saves it, for an item that reaches a socket uncarried.
        wasKinematic = body != null && body.isKinematic;
        usedGravity = body != null && body.useGravity;
        // Includes inactive children so every collider is disabled while carried and restored
        // afterwards.
        colliders = GetComponentsInChildren<Collider>(true);
        colliderTriggerStates = new bool[colliders.Length];
        originalParent = transform.parent;
    }

    public bool PickUp(Transform holdPoint)
    {
        if (!CanBePickedUp || holdPoint == null)
        {
            return false;
        }

        bool fromSocket = IsPlaced;
        // Leaving the socket first keeps the socket and this object agreeing on CurrentSocket.
        CurrentSocket?.Remove(this);
        CurrentSocket = null;
        IsPlaced = false;
        IsHeld = true;
        // Re-read on every pickup so a drop returns the object to the parent it had just before
        // this carry, not the one from Awake.
        originalParent = transform.parent;

        ConfigurePhysicsForCarry(fromSocket);
        transform.SetParent(holdPoint, false);
        transform.localPosition = heldLocalPosition;
        transform.localRotation = Quaternion.Euler(heldLocalEulerAngles);
        return true;
    }

    public void Drop(Vector3 forward)
    {
        if (!IsHeld)
        {
            return;
        }

        IsHeld = false;
        // World position is kept, so the object drops from where the hold point left it.
        transform.SetParent(originalParent, true);
        RestorePhysics();

        if (body != null)
        {
            // Default example: forward (0,0,2) gives a velocity change of (0,0.15,0.75), i.e. 0.75
            // forward plus 0.15 up, independent of mass.
            Vector3 impulse = forward.normalized * dropForwardImpulse + Vector3.up * dropUpImpulse;
            body.AddForce(impulse, ForceMode.VelocityChange);
        }
    }

    public void PlaceOn(PlacementSocket socket, Transform snapPoint, bool lockInPlace)
    {
        IsHeld = false;
        IsPlaced = true;
        CurrentSocket = socket;

        Transform target = snapPoint != null ? snapPoint : socket.transform;
        transform.SetParent(target, true);
        transform.position = target.position;
        transform.rotation = target.rotation;

        ConfigurePhysicsForPlaced(lockInPlace);
    }

    private void ConfigurePhysicsForCarry(bool fromSocket)
    {
        if (body != null)
        {
            // Saved before being forced kinematic so RestorePhysics can put the body back as it
            // was after a drop. Out of a socket the body holds the socket's state, so the one
            // saved when it was picked up before placing is kept.
            if (!fromSocket)
            {
                wasKinematic = body.isKinematic;
                usedGravity = body.useGravity;
            }

            // Velocities are only cleared while non-kinematic, then the body is made kinematic so
            // it follows the hold point.
            body.isKinematic = false;
            body.linearVelocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
            body.useGravity = false;
            body.isKinematic = true;
        }

        for (int i = 0; i < colliders.Length; i++)
        {
            colliderTriggerStates[i] = colliders[i].isTrigger;
            colliders[i].enabled = false;
        }
    }

    private void ConfigurePhysicsForPlaced(bool lockInPlace)
    {
        RestoreColliderStates();
        if (body == null)
        {
            return;
        }

        if (!body.isKinematic)
        {
            body.linearVelocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }

        // Socket objects often use trigger colliders for puzzle detection. If this
        // Rigidbody stays non-kinematic, gravity/body-level collision can drag the
        // gem back out of the socket.
        body.useGravity = !lockInPlace;
        // Placed objects skip the saved kinematic and gravity state; a later drop still restores
        // it because it is only saved on pickup.
        body.isKinematic = lockInPlace;
    }

    private void RestorePhysics()
    {
        RestoreColliderStates();
        if (body == null)
        {
            return;
        }

        body.useGravity = usedGravity;
        body.isKinematic = wasKinematic;
    }

    private void RestoreColliderStates()
    {
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = true;
            // Colliders are re-enabled with the trigger flag they had when picked up.
            colliders[i].isTrigger = colliderTriggerStates[i];
        }
    }
}
