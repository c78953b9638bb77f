/*
 * Keeps a curse value between 0 and maxCurse and reports whether it has reached the double-spirit
 * and hallucination thresholds; AddCurse and ClearCurse raise Changed only when the value actually
 * moves.
 */
using UnityEngine;

// 诅咒值：累积到阈值后触发额外魂生成与幻觉。
[DisallowMultipleComponent]
public sealed class PlayerCurse : MonoBehaviour
{
    [Header("Curse")]
    [Min(1)] public int maxCurse = 100;
    [SerializeField] private int currentCurse;

    [Header("Thresholds")]
    [Min(0)] public int doubleSpiritThreshold = 30;
    [Min(0)] public int hallucinationThreshold = 50;

    public int CurrentCurse => currentCurse;
    public float NormalizedCurse => maxCurse <= 0 ? 0f : Mathf.Clamp01((float)currentCurse / maxCurse);
    public bool ShouldSpawnDoubleSpirit => currentCurse >= doubleSpiritThreshold;
    public bool ShouldHallucinate => currentCurse >= hallucinationThreshold;

    public event System.Action<PlayerCurse> Changed;

    private void Awake()
    {
        // Max(1, …) keeps the bound positive even when maxCurse is zero or below.
        currentCurse = Mathf.Clamp(currentCurse, 0, Mathf.Max(1, maxCurse));
        Changed?.Invoke(this);
    }

    public void AddCurse(int amount)
    {
        if (amount <= 0)
        {
            return;
        }

        int limit = Mathf.Max(1, maxCurse);
        // With currentCurse 90, amount 20 and maxCurse 100 the value clamps to 100; a further add
        // then equals currentCurse and returns without an event.
        int value = Mathf.Clamp(currentCurse + amount, 0, limit);
        if (value == currentCurse)
        {
            return;
        }

        currentCurse = value;
        Changed?.Invoke(this);
    }

    public void ClearCurse()
    {
        if (currentCurse == 0)
        {
            return;
        }

        currentCurse = 0;
        Changed?.Invoke(this);
    }
}
