/*
 * Checks a set of placement sockets every frame, and when the group's solved state changes it
 * opens or closes the linked doors and raises the matching event. The group counts as solved only
 * if the array is non-empty and every entry is non-null and reports IsSolved. With
 * stayOpenOnceSolved, the first solve latches, so the group never reports unsolved again.
 */
using UnityEngine;
using UnityEngine.Events;

[DisallowMultipleComponent]
public sealed class SocketPuzzleGroup : MonoBehaviour
{
    [Header("Sockets")]
    public PlacementSocket[] sockets;

    [Header("Doors")]
    public PuzzleDoorMover[] doorsToOpen;
    public bool stayOpenOnceSolved = true;

    [Header("Events")]
    public UnityEvent onSolved;
    public UnityEvent onUnsolved;

    private bool solved;
    private bool solvedOnce;

    public bool IsSolved => solved;

    private void Update()
    {
        bool allSolved = AreAllSocketsSolved();
        if (stayOpenOnceSolved && solvedOnce)
        {
            allSolved = true;
        }

        // The group acts only on a change, so doors and events fire once per transition, not every
        // frame.
        if (allSolved == solved)
        {
            return;
        }

        solved = allSolved;
        if (solved)
        {
            solvedOnce = true;
            SetDoorsOpen(true);
            onSolved?.Invoke();
        }
        else
        {
            SetDoorsOpen(false);
            onUnsolved?.Invoke();
        }
    }

    private bool AreAllSocketsSolved()
    {
        if (sockets == null || sockets.Length == 0)
        {
            return false;
        }

        for (int i = 0; i < sockets.Length; i++)
        {
            if (sockets[i] == null || !sockets[i].IsSolved)
            {
                return false;
            }
        }

        return true;
    }

    private void SetDoorsOpen(bool open)
    {
        if (doorsToOpen == null)
        {
            return;
        }

        for (int i = 0; i < doorsToOpen.Length; i++)
        {
            if (doorsToOpen[i] != null)
            {
                doorsToOpen[i].SetOpen(open);
            }
        }
    }
}
