/*
 * Gives a dead DarkCreature a dropChance of spawning a random LootOrb near where it died. It
 * subscribes to the creature's Died event in Awake and unsubscribes in OnDestroy.
 */
using UnityEngine;

// Attach beside DarkCreature: chance to drop a random loot orb at the death spot (on top of its curse).
[DisallowMultipleComponent]
[RequireComponent(typeof(DarkCreature))]
public sealed class DarkCreatureLootDropper : MonoBehaviour
{
    [Header("Drop")]
    [Range(0f, 1f)]
    public float dropChance = 0.25f;
    [Min(0f)]
    public float spawnHeight = 0.85f;
    [Min(0f)]
    public float scatterRadius = 0.35f;

    private DarkCreature creature;

    private void Awake()
    {
        creature = GetComponent<DarkCreature>();
        creature.Died += OnCreatureDied;
    }

    private void OnDestroy()
    {
        if (creature != null)
        {
            creature.Died -= OnCreatureDied;
        }
    }

    private void OnCreatureDied(DarkCreature deadCreature)
    {
        // Random.value lies in 0..1, so a dropChance of 0.25 drops on roughly one death in four.
        if (Random.value > dropChance)
        {
            return;
        }

        // The scatter lies in the horizontal plane, and the orb spawns spawnHeight above the
        // creature's pivot.
        var scatter = Random.insideUnitCircle * scatterRadius;
        LootOrb.SpawnRandom(transform.position + new Vector3(scatter.x, spawnHeight, scatter.y));
    }
}
