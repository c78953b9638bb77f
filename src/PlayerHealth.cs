/*
 * Holds the player's maximum and current health: sacrifices lower the maximum toward
 * minimumMaxHealth, while damage and healing move current health between 0 and that maximum, each
 * raising Changed. Damage also raises Damaged with the health actually lost. The first time health
 * hits zero it resets time, audio and cursor, raises Died, and may start a coroutine that loads
 * deathSceneName or reloads the active scene after a realtime delay. Once dead, sacrifice, damage
 * and healing do nothing until SetMaxHealthForDebug revives the player.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

// 玩家血量：最大生命值可被献祭削减，受伤与治疗作用于当前血量。
[DisallowMultipleComponent]
public sealed class PlayerHealth : MonoBehaviour
{
    [Header("Health")]
    [Min(1)] public int startingMaxHealth = 100;
    [Min(1)] public int minimumMaxHealth = 25;
    [SerializeField] private int maxHealth;
    [SerializeField] private int currentHealth;
    public bool restartSceneOnDeath = true;
    public bool loadMainMenuOnDeath = true;
    public string deathSceneName = "MainMenu";
    [Min(0f)] public float deathSceneLoadDelay = 2.2f;
    /// <summary>
    /// Lets the death sequence start at most once; SetMaxHealthForDebug clears it.
    /// </summary>
    private bool deathSequenceStarted;

    public int MaxHealth => maxHealth;
    public int CurrentHealth => currentHealth;
    public float NormalizedHealth => maxHealth <= 0 ? 0f : Mathf.Clamp01((float)currentHealth / maxHealth);
    public bool IsDead => currentHealth <= 0;

    public event System.Action<PlayerHealth> Changed;
    public event System.Action<PlayerHealth, int> Damaged;
    public event System.Action<PlayerHealth> Died;

    private void Awake()
    {
        if (maxHealth <= 0)
        {
            maxHealth = startingMaxHealth;
        }

        // A serialized current health of zero, below zero or above the maximum becomes a full bar.
        if (currentHealth <= 0 || currentHealth > maxHealth)
        {
            currentHealth = maxHealth;
        }

        NotifyChanged();
    }

    public bool SacrificeMaxHealth(int amount)
    {
        if (amount <= 0 || IsDead)
        {
            return false;
        }

        // With maxHealth 50 and minimumMaxHealth 25, sacrificing 25 leaves exactly 25 and
        // succeeds, while 30 would leave 20 and is rejected unchanged.
        if (maxHealth - amount < minimumMaxHealth)
        {
            return false;
        }

        maxHealth -= amount;
        // At 80 of 100, a sacrifice of 25 leaves 75 of 75.
        currentHealth = Mathf.Min(currentHealth, maxHealth);
        NotifyChanged();
        return true;
    }

    public void Damage(int amount)
    {
        if (amount <= 0 || IsDead)
        {
            return;
        }

        int previousHealth = currentHealth;
        currentHealth = Mathf.Max(0, currentHealth - amount);
        // Damage beyond remaining health is not counted: 30 damage at 10 health reports 10.
        int actualDamage = Mathf.Max(0, previousHealth - currentHealth);
        NotifyChanged();

        if (actualDamage > 0)
        {
            Damaged?.Invoke(this, actualDamage);
        }

        if (currentHealth <= 0 && !deathSequenceStarted)
        {
            deathSequenceStarted = true;
            UnlockCursorForDeath();
            Died?.Invoke(this);
            // Without either flag, the sequence ends after Died and no scene loads.
            if (loadMainMenuOnDeath || restartSceneOnDeath)
            {
                StartCoroutine(LoadSceneAfterDeath());
            }
        }
    }

    public void HealToCurrentMaximum()
    {
        if (IsDead)
        {
            return;
        }

        currentHealth = maxHealth;
        NotifyChanged();
    }

    public void Heal(int amount)
    {
        if (amount <= 0 || IsDead)
        {
            return;
        }

        currentHealth = Mathf.Min(maxHealth, currentHealth + amount);
        NotifyChanged();
    }

    [ContextMenu("Debug/Set MaxHealth Stage 100")]
    private void DebugSetMaxHealthStage100()
    {
        SetMaxHealthForDebug(100);
    }

    [ContextMenu("Debug/Set MaxHealth Stage 75")]
    private void DebugSetMaxHealthStage75()
    {
        SetMaxHealthForDebug(75);
    }

    [ContextMenu("Debug/Set MaxHealth Stage 50")]
    private void DebugSetMaxHealthStage50()
    {
        SetMaxHealthForDebug(50);
    }

    [ContextMenu("Debug/Set MaxHealth Stage 25")]
    private void DebugSetMaxHealthStage25()
    {
        SetMaxHealthForDebug(25);
    }

    private void SetMaxHealthForDebug(int value)
    {
        // Keeps the maximum between minimumMaxHealth and startingMaxHealth, the upper bound never
        // below the floor; under the defaults 10 becomes 25.
        maxHealth = Mathf.Clamp(value, minimumMaxHealth, Mathf.Max(minimumMaxHealth, startingMaxHealth));
        // A dead player returns at the new maximum; otherwise current health is kept but pulled
        // into 1 through maxHealth.
        currentHealth = Mathf.Clamp(currentHealth <= 0 ? maxHealth : currentHealth, 1, maxHealth);
        deathSequenceStarted = false;
        NotifyChanged();
    }

    private IEnumerator LoadSceneAfterDeath()
    {
        if (deathSceneLoadDelay > 0f)
        {
            yield return new WaitForSecondsRealtime(deathSceneLoadDelay);
        }

        // If deathSceneName is not in the build settings, control falls through to reloading the
        // active scene when restartSceneOnDeath allows it.
        if (loadMainMenuOnDeath && CanLoadSceneByName(deathSceneName))
        {
            UnlockCursorForDeath();
            SceneManager.LoadScene(deathSceneName);
            yield break;
        }

        if (restartSceneOnDeath)
        {
            UnlockCursorForDeath();
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
    }

    private static void UnlockCursorForDeath()
    {
        // Time scale and the audio pause carry into the loaded scene, so both are reset here along
        // with a free, visible cursor.
        Time.timeScale = 1f;
        AudioListener.pause = false;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    private static bool CanLoadSceneByName(string sceneName)
    {
        if (string.IsNullOrWhiteSpace(sceneName))
        {
            return false;
        }

        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            string path = SceneUtility.GetScenePathByBuildIndex(i);
            // Matches the file name at the end of the build path with either separator, ignoring
            // case, so MainMenu matches Assets/Scenes/MainMenu.unity.
            if (path.EndsWith("/" + sceneName + ".unity", System.StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith("\\" + sceneName + ".unity", System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    private void NotifyChanged()
    {
        Changed?.Invoke(this);
    }
}
