/*
 * Each frame this finds the closest DemonDialogue within reach and shows the talk prompt on the
 * HUD. When E is pressed that frame, it plays the interact sound and starts that demon's
 * interaction, passing the player's health component. Nothing happens while no HUD is found or a
 * dialogue is already open.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class PlayerDemonInteractor : MonoBehaviour
{
    [Header("Interaction")]
    [Min(0.5f)] public float searchRadius = 3.25f;
    public string promptText = "E - говорить";

    [Header("References")]
    public PlayerHealth playerHealth;
    public TamplierHUD hud;
    public PlayerActionAudio actionAudio;

    private DemonDialogue nearestDemon;

    private void Awake()
    {
        if (playerHealth == null)
        {
            playerHealth = GetComponent<PlayerHealth>();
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
        // The HUD singleton may not exist yet in Awake, so it is looked up again each frame until
        // found.
        if (hud == null)
        {
            hud = TamplierHUD.Instance;
        }

        nearestDemon = FindNearestDemon();
        if (nearestDemon == null || hud == null || hud.IsDialogueOpen)
        {
            return;
        }

        hud.ShowPrompt(promptText);
        if (WasInteractPressedThisFrame())
        {
            actionAudio?.PlayInteract();
            nearestDemon.Interact(playerHealth);
        }
    }

    private DemonDialogue FindNearestDemon()
    {
        DemonDialogue[] demons = FindObjectsByType<DemonDialogue>();
        DemonDialogue best = null;
        float bestDistance = float.PositiveInfinity;
        for (int i = 0; i < demons.Length; i++)
        {
            DemonDialogue demon = demons[i];
            if (demon == null)
            {
                continue;
            }

            float distance = Vector3.Distance(transform.position, demon.InteractionPosition);
            // The larger radius wins: with searchRadius 3.25 and a demon radius of 5, a demon 4 m
            // away is accepted.
            float acceptedRadius = Mathf.Max(searchRadius, demon.interactionRadius);
            // The strict comparison keeps the earlier demon on an exact tie.
            if (distance > acceptedRadius || distance >= bestDistance)
            {
                continue;
            }

            best = demon;
            bestDistance = distance;
        }

        return best;
    }

    private static bool WasInteractPressedThisFrame()
    {
        return UnityEngine.InputSystem.Keyboard.current != null && UnityEngine.InputSystem.Keyboard.current.eKey.wasPressedThisFrame;
    }
}
