/// <summary>
/// What a loot orb gives; LootOrb.SpawnRandom draws one of the four with Random.Range(0, 4), so the
/// order matters.
/// </summary>
public enum LootOrbType
{
    Speed,
    Jump,
    BeamCharge,
    Health
}
