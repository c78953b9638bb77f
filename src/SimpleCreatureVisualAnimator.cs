/*
 * Animates a creature's visual child with a bob and a forward lean, both scaled by the root's
 * horizontal speed. Speed is measured from how far the root moved since the last frame.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class SimpleCreatureVisualAnimator : MonoBehaviour
{
    [Header("References")]
    public Transform visualRoot;
    public DarkCreature creature;

    [Header("Motion")]
    [Min(0f)]
    public float bobHeight = 0.045f;
    [Min(0f)]
    public float bobSpeed = 5.6f;
    [Min(0f)]
    public float leanAngle = 5f;
    [Min(0f)]
    public float rotationSharpness = 12f;

    private Vector3 lastPosition;
    private Vector3 startLocalPosition;
    private Quaternion startLocalRotation;
    private float phase;

    private void Awake()
    {
        if (creature == null)
        {
            creature = GetComponent<DarkCreature>();
        }

        if (visualRoot == null)
        {
            // Never the creature itself: resetting its local position each frame would pin it in
            // place, so a renderer on the root or none leaves nothing to animate.
            Renderer childRenderer = GetComponentInChildren<Renderer>(true);
            visualRoot = childRenderer != null && childRenderer.transform != transform ? childRenderer.transform : null;
        }

        // Captured rest pose that every frame's offset is applied to.
        startLocalPosition = visualRoot != null ? visualRoot.localPosition : Vector3.zero;
        startLocalRotation = visualRoot != null ? visualRoot.localRotation : Quaternion.identity;
        lastPosition = transform.position;
        phase = Random.value * 100f;
    }

    private void Update()
    {
        if (visualRoot == null)
        {
            return;
        }

        Vector3 delta = transform.position - lastPosition;
        delta.y = 0f;
        // Normalised so 3 units per second or more gives 1; moving 0.02 units in a 0.016 s frame
        // is 1.25 units per second, giving about 0.42.
        float speed = Mathf.Clamp01(delta.magnitude / Mathf.Max(Time.deltaTime, 0.0001f) / 3f);
        // Scaled by speed, so a creature standing still does not bob.
        float bob = Mathf.Sin((Time.time + phase) * bobSpeed) * bobHeight * speed;
        visualRoot.localPosition = startLocalPosition + Vector3.up * bob;

        Quaternion targetRotation = startLocalRotation * Quaternion.Euler(speed * leanAngle, 0f, 0f);
        // Frame-rate independent smoothing; a sharpness of 12 at 0.016 s gives a blend of about
        // 0.175 per frame.
        float lerp = 1f - Mathf.Exp(-rotationSharpness * Time.deltaTime);
        visualRoot.localRotation = Quaternion.Slerp(visualRoot.localRotation, targetRotation, lerp);

        lastPosition = transform.position;
    }
}
