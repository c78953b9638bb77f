/*
 * Slides the object between where it starts and that spot plus a fixed offset, moving each frame
 * at a constant speed toward whichever end the open flag picks. Awake fixes both ends in world
 * space, and only the context menu command recomputes them. SetOpen, Open and Close only flip the
 * flag, and Update does all the movement.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class PuzzleDoorMover : MonoBehaviour
{
    [Header("Movement")]
    public Vector3 openOffset = new Vector3(0f, -4f, 0f);
    [Min(0.01f)]
    public float moveSpeed = 2.5f;
    public bool startOpen;

    private Vector3 closedPosition;
    private Vector3 openPosition;
    private bool isOpen;

    public bool IsOpen => isOpen;

    private void Awake()
    {
        closedPosition = transform.position;
        openPosition = closedPosition + openOffset;
        isOpen = startOpen;

        if (startOpen)
        {
            transform.position = openPosition;
        }
    }

    private void Update()
    {
        Vector3 target = isOpen ? openPosition : closedPosition;
        // MoveTowards never overshoots the target: with speed 2.5 and the default offset of 4
        // units down, a full travel takes 1.6 seconds.
        transform.position = Vector3.MoveTowards(
            transform.position,
            target,
            moveSpeed * Time.deltaTime);
    }

    public void SetOpen(bool open)
    {
        isOpen = open;
    }

    public void Open()
    {
        SetOpen(true);
    }

    public void Close()
    {
        SetOpen(false);
    }

    [ContextMenu("Use Current Position As Closed")]
    private void UseCurrentPositionAsClosed()
    {
        closedPosition = transform.position;
        openPosition = closedPosition + openOffset;
    }

    private void OnDrawGizmosSelected()
    {
        Vector3 basePosition = Application.isPlaying ? closedPosition : transform.position;
        Vector3 opened = basePosition + openOffset;

        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(basePosition, opened);
        Gizmos.DrawWireCube(opened, Vector3.one * 0.4f);
    }
}
