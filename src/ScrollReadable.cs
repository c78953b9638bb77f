/*
 * Shows a scroll's title and text on a HUD once, then hides the assigned object, or this one if
 * none is set. Read runs from code that passes a HUD, or from a mouse click when that is allowed.
 * With no HUD given, it uses TamplierHUD.Instance.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class ScrollReadable : MonoBehaviour
{
    [Header("Text")]
    public string scrollTitle = "Свиток";
    [TextArea(4, 12)]
    public string scrollText = "Чернила дрожат на ветхом пергаменте...";

    [Header("Interaction")]
    public string promptText = "E - читать";
    public GameObject objectToHide;
    public bool allowMouseClick;

    private bool wasRead;

    public string PromptText => promptText;
    public bool CanRead => !wasRead && isActiveAndEnabled;

    private void Reset()
    {
        objectToHide = gameObject;
    }

    public void Read(TamplierHUD hud = null)
    {
        if (!CanRead)
        {
            return;
        }

        // The scroll is marked read before the HUD lookup, so later calls return early even if no
        // HUD was found.
        wasRead = true;
        if (hud == null)
        {
            hud = TamplierHUD.Instance;
        }
        if (hud != null)
        {
            hud.ShowScroll(scrollTitle, scrollText);
        }

        (objectToHide != null ? objectToHide : gameObject).SetActive(false);
    }

    private void OnMouseDown()
    {
        if (allowMouseClick)
        {
            Read();
        }
    }
}
