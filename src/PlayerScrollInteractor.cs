/*
 * Each frame this sphere-casts along the camera's view for a ScrollReadable and shows its prompt
 * text when it can be read. On an E press it plays the interact sound and has the scroll read
 * itself into the HUD. Nothing is checked while no HUD exists or a dialogue is open.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class PlayerScrollInteractor : MonoBehaviour
{
    [Header("Interaction")]
    [Min(0.25f)] public float readRange = 2.6f;
    [Min(0.01f)] public float readRadius = 0.22f;
    public LayerMask readableMask = ~0;

    [Header("References")]
    public Camera playerCamera;
    public TamplierHUD hud;
    public PlayerActionAudio actionAudio;

    private void Awake()
    {
        if (playerCamera == null)
        {
            playerCamera = Camera.main;
        }

        if (hud == null)
        {
            hud = TamplierHUD.Instance;
        }

        if (actionAudio == null)
        {
            actionAudio = GetComponent<PlayerActionAudio>();
        }
    }

    private void Update()
    {
        if (hud == null)
        {
            hud = TamplierHUD.Instance;
        }

        if (hud == null || hud.IsDialogueOpen)
        {
            return;
        }

        ScrollReadable scroll = FindLookedAtScroll();
        // A scroll that cannot currently be read shows no prompt and ignores E.
        if (scroll == null || !scroll.CanRead)
        {
            return;
        }

        hud.ShowPrompt(scroll.PromptText);
        if (WasInteractPressedThisFrame())
        {
            actionAudio?.PlayInteract();
            scroll.Read(hud);
        }
    }

    private ScrollReadable FindLookedAtScroll()
    {
        Transform cameraTransform = playerCamera != null ? playerCamera.transform : transform;
        Vector3 origin = cameraTransform.position;
        Vector3 direction = cameraTransform.forward;
        // Unlike the pickup cast, this one hits triggers, so a trigger-only collider on a scroll
        // can be read. The first collider hit decides the result, even if it has no
        // ScrollReadable.
        if (Physics.SphereCast(origin, readRadius, direction, out RaycastHit hit, readRange, readableMask, QueryTriggerInteraction.Collide))
        {
            return hit.collider.GetComponentInParent<ScrollReadable>();
        }

        return null;
    }

    private static bool WasInteractPressedThisFrame()
    {
        return UnityEngine.InputSystem.Keyboard.current != null && UnityEngine.InputSystem.Keyboard.current.eKey.wasPressedThisFrame;
    }
}
