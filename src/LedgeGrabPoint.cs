/*
 * Marks a ledge and works out where a character hangs below it and where it stands on top after
 * climbing, with optional hand-placed transforms overriding the generated points. The transform's
 * forward axis points away from the wall: hang points sit forward and below, stand points behind
 * and slightly above, and the hang pose faces back toward the wall. CanGrabFrom limits grabs by
 * approach angle, Reset sets up a trigger on the Ledge layer, and gizmos draw the points in the
 * editor.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class LedgeGrabPoint : MonoBehaviour
{
    [Header("Optional Points")]
    public Transform hangPoint;
    public Transform standPoint;

    [Header("Generated Points")]
    [Min(0f)] public float hangDistanceOutward = 0.42f;
    [Min(0f)] public float hangDrop = 1.08f;
    [Min(0f)] public float standDistanceInward = 0.68f;
    public float standHeightOffset = 0.05f;

    [Header("Grab Rules")]
    [Range(10f, 120f)] public float maxApproachAngle = 75f;
    [Min(0.05f)] public float climbDuration = 0.55f;

    public Vector3 HangPosition
    {
        get
        {
            return hangPoint != null
                ? hangPoint.position
                : transform.position + transform.forward * hangDistanceOutward
                    - Vector3.up * hangDrop;
        }
    }

    public Vector3 StandPosition
    {
        get
        {
            return standPoint != null
                ? standPoint.position
                : transform.position - transform.forward * standDistanceInward
                    + Vector3.up * standHeightOffset;
        }
    }

    public Quaternion HangRotation
    {
        get
        {
            Vector3 towardWall = -transform.forward;
            // Flattened so the hang pose stays upright; if forward is near vertical there is no
            // horizontal direction and the transform's own rotation is used.
            towardWall.y = 0f;
            return towardWall.sqrMagnitude > 0.001f
                ? Quaternion.LookRotation(towardWall.normalized, Vector3.up)
                : transform.rotation;
        }
    }

    public bool CanGrabFrom(Vector3 playerPosition, Vector3 approachDirection)
    {
        Vector3 approach = Vector3.ProjectOnPlane(approachDirection, Vector3.up);
        Vector3 inward = Vector3.ProjectOnPlane(-transform.forward, Vector3.up);
        // A vertical or zero approach, or a vertical ledge forward, has no horizontal direction to
        // compare, so the grab is allowed.
        if (approach.sqrMagnitude < 0.001f || inward.sqrMagnitude < 0.001f)
            return true;

        // With the default 75 degrees the limit is about 0.26, so any approach within 75 degrees
        // of heading straight into the wall passes.
        float dotLimit = Mathf.Cos(maxApproachAngle * Mathf.Deg2Rad);
        return Vector3.Dot(approach.normalized, inward.normalized) >= dotLimit;
    }

    private void Reset()
    {
        // Reset runs in the editor when the component is added; the layer is only changed if a
        // layer named Ledge exists.
        int ledgeLayer = LayerMask.NameToLayer("Ledge");
        if (ledgeLayer >= 0)
            gameObject.layer = ledgeLayer;

        BoxCollider collider = GetComponent<BoxCollider>();
        if (collider == null)
            collider = gameObject.AddComponent<BoxCollider>();

        collider.isTrigger = true;
        collider.size = new Vector3(1.25f, 0.7f, 0.45f);
        collider.center = new Vector3(0f, -0.28f, 0.12f);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.3f, 0.9f, 1f, 0.85f);
        Gizmos.DrawSphere(HangPosition, 0.08f);
        Gizmos.DrawLine(transform.position, HangPosition);

        Gizmos.color = new Color(0.35f, 1f, 0.45f, 0.85f);
        Gizmos.DrawSphere(StandPosition, 0.1f);
        Gizmos.DrawLine(transform.position, StandPosition);

        Gizmos.color = new Color(1f, 0.8f, 0.25f, 0.85f);
        Gizmos.DrawRay(transform.position, transform.forward * 0.55f);
    }
}
