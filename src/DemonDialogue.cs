/*
 * Sells a one-time hint in exchange for a cut to the player's maximum health. Interact goes
 * through the HUD singleton and opens the offer until the hint is bought, then shows the shorter
 * repeated hint. AcceptDeal charges the price through SacrificeMaxHealth and returns the text to
 * display, marking the hint as given only when payment succeeds.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class DemonDialogue : MonoBehaviour
{
    [Header("Interaction")]
    public string demonName = "Демон у святыни";
    [Min(0.5f)]
    public float interactionRadius = 3f;
    public Transform talkPoint;
    [Min(1)]
    public int maxHealthCost = 25;

    [Header("Dialogue")]
    [TextArea(2, 5)]
    public string offerText = "Я знаю, куда ведет первый след. Но знание всегда входит через рану.";
    [TextArea(2, 5)]
    public string hintText = "Иди к крепости. В ее мертвом зале лежит белый череп. Поверни его трижды, и камень вспомнит дверь.";
    [TextArea(2, 5)]
    public string repeatedHintText = "Ты уже заплатил за этот след. Крепость. Белый череп. Три поворота.";
    [TextArea(2, 4)]
    public string cannotPayText = "В тебе осталось слишком мало жизни для моей цены.";

    public Vector3 InteractionPosition
    {
        get
        {
            // Falls back to this object's own position when no talk point is set.
            return talkPoint != null ? talkPoint.position : transform.position;
        }
    }

    public bool HasGivenHint
    {
        get
        {
            return hasGivenHint;
        }
    }

    /// <summary>
    /// Private and not serialized, so the flag exists only in memory for this instance.
    /// </summary>
    private bool hasGivenHint;

    private void Reset()
    {
        // Find with a plain name checks direct children only.
        Transform existingTalkPoint = transform.Find("TalkPoint");

        if (existingTalkPoint != null)
        {
            talkPoint = existingTalkPoint;
        }
    }

    private void Awake()
    {
        if (talkPoint == null)
        {
            Transform existingTalkPoint = transform.Find("TalkPoint");

            if (existingTalkPoint != null)
            {
                talkPoint = existingTalkPoint;
            }
        }
    }

    public bool IsInRange(Vector3 worldPosition)
    {
        // Full 3D distance, inclusive at exactly interactionRadius.
        return Vector3.Distance(worldPosition, InteractionPosition) <= interactionRadius;
    }

    public void Interact(PlayerHealth playerHealth)
    {
        // Without a HUD instance the interaction does nothing at all.
        if (TamplierHUD.Instance == null)
        {
            return;
        }

        if (hasGivenHint)
        {
            TamplierHUD.Instance.ShowMessage(demonName, repeatedHintText);
            return;
        }

        TamplierHUD.Instance.ShowDemonOffer(this, playerHealth);
    }

    public bool AcceptDeal(PlayerHealth playerHealth, out string resultText)
    {
        if (playerHealth == null)
        {
            resultText = "Некому платить цену.";
            return false;
        }

        // A refused payment leaves hasGivenHint false, so the offer can be made again.
        if (!playerHealth.SacrificeMaxHealth(maxHealthCost))
        {
            resultText = cannotPayText;
            return false;
        }

        hasGivenHint = true;
        resultText = hintText;
        return true;
    }
}
