/*
 * Plays the game through the test host, which advances frames, presses keys and the mouse button
 * and records sounds, view lines and drawn text. The tests check melee, creature approach and
 * projectiles, spawn-zone timing, loot orbs, the beam, the spirit stalker and the curse. Each test
 * first loads the map, places creatures by hand or lets the game spawn them, then advances time
 * with Host.Wait or Host.Step before asserting. Several tests raise the shared static
 * Time.timeScale so delays of minutes pass in seconds of frames. A check that a creature is null
 * relies on Unity's equality, under which a destroyed object compares equal to null.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CombatTests : GameTest
{
    /// <summary>
    /// Searched anew on each read, so it sees creatures spawned or destroyed since the last read.
    /// </summary>
    private static DarkCreature[] Creatures => Object.FindObjectsByType<DarkCreature>();

    private static int Spirits => Object.FindObjectsByType<SpiritVisualFlicker>().Length;

    // Built like the zone's bare creature, so the loot dropper rides along.
    private static DarkCreature Creature(Vector3 position)
    {
        GameObject go = new GameObject("DarkCreature");
        go.transform.position = position;
        DarkCreature creature = go.AddComponent<DarkCreature>();
        go.AddComponent<DarkCreatureLootDropper>();
        return creature;
    }

    /// <summary>
    /// Distance on the ground plane only, so height is ignored: (3, 5, 4) and the origin give 5.
    /// </summary>
    private static float FlatDistance(Vector3 a, Vector3 b) => Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));

    private static void Face(Vector3 target)
    {
        // The bearing comes from Atan2(x, z) because yaw 0 looks along +z; DeltaAngle gives the
        // shortest signed turn, e.g. yaw 350 toward bearing 45 gives +55, not -305.
        Vector3 to = target - Player.position;
        TurnDegrees(Mathf.DeltaAngle(Player.eulerAngles.y, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg));
    }

    [Fact]
    public void Melee_LeftButtonSwingsHandsAndHitsNearestCreatureInView()
    {
        LoadMap();
        DarkCreature near = Creature(new Vector3(0f, 0f, 1.8f));
        DarkCreature far = Creature(new Vector3(0f, 0f, 2.9f));
        Transform hands = Named("Hands_Root").transform;
        float restZ = hands.localPosition.z;

        Host.Press("mouse");
        // Mid-swing the hands are still out, more than 0.05 ahead of rest, and one attack sound
        // has played.
        Host.Wait(0.12f);
        Assert.True(hands.localPosition.z > restZ + 0.05f, "the hands punch forward");
        Assert.Equal(1, SoundsNamed("Player_Attack"));
        // The wait lets the attack come off cooldown, so the second press lands a second hit on
        // the near creature, which dies while the farther one survives.
        Host.Wait(0.5f);
        Host.Press("mouse");

        Assert.True(near == null);
        Assert.True(far != null);
    }

    [Fact]
    public void Creatures_WalkUpCastHurtingProjectilesAndDieAfterTwoHits()
    {
        LoadMap();
        Find<DarkCreatureSpawnZone>().SpawnWave();
        DarkCreature creature = Creatures[0];
        float startDistance = FlatDistance(creature.transform.position, Player.position);

        Host.Wait(8f);

        Assert.True(startDistance > 10f);
        // Every creature stops between 3 and 5.05 m flat from the player, at casting range rather
        // than closing in.
        Assert.All(Creatures, c => Assert.InRange(FlatDistance(c.transform.position, Player.position), 3f, 5.05f));
        Assert.InRange(creature.transform.position.y, 0f, 0.05f);
        Assert.True(Find<PlayerHealth>().CurrentHealth < 100);
        Assert.True(SoundsNamed("Dark_Projectile_Impact") > 0);

        Face(creature.transform.position);
        Host.Hold("w");
        // Walks one frame at a time until the creature is within 1.6 m, inside melee reach.
        while (FlatDistance(creature.transform.position, Player.position) > 1.6f)
        {
            Host.Step();
        }

        Host.Release("w");
        Host.Press("mouse");
        Assert.True(creature != null);
        // The second hit comes past the cooldown; one hit alone leaves the creature alive.
        Host.Wait(0.6f);
        Host.Press("mouse");

        Assert.True(creature == null);
        // The wave's other creature remains, and the one kill adds 5 to the curse.
        Assert.Single(Creatures);
        Assert.Equal(5, Find<PlayerCurse>().CurrentCurse);
    }

    [Fact]
    public void Creature_NeedsItsHitsPastTheCooldownAndDiesOnce()
    {
        LoadMap();
        DarkCreature creature = Creature(new Vector3(0f, 0f, 1.8f));
        // A drop chance of 1 makes the death leave exactly one orb, checked at the end.
        creature.GetComponent<DarkCreatureLootDropper>().dropChance = 1f;
        int deaths = 0;
        creature.Died += _ => deaths++;

        Host.Press("mouse");
        // One frame after the first swing, the second press falls inside the cooldown and must not
        // count.
        Host.Step();
        Host.Press("mouse");
        Assert.True(creature != null, "the second swing comes inside the cooldown");
        Host.Wait(0.6f);
        Host.Press("mouse");

        Assert.True(creature == null);
        // Still 1 after later frames, so Died fires once per creature.
        Assert.Equal(1, deaths);
        Assert.Equal(5, Find<PlayerCurse>().CurrentCurse);
        Assert.Single(Object.FindObjectsByType<LootOrb>());
    }

    [Fact]
    public void Projectile_PassesItsOwnerAndHurtsThePlayer()
    {
        LoadMap();
        // Facing away and not turning, the creature casts through its own body.
        DarkCreature creature = Creature(new Vector3(0f, 0f, 4f));
        creature.rotationSharpness = 0f;
        creature.projectileForwardOffset = 1f;

        Host.Wait(0.3f);
        // Taken while the projectile exists, so it can be checked after the projectile is gone.
        Material material = Find<DarkCreatureProjectile>().GetComponentInChildren<Renderer>().sharedMaterial;
        Host.Wait(0.7f);

        // One hit takes the player from 100 to 95, with a single impact sound.
        Assert.Equal(95, Find<PlayerHealth>().CurrentHealth);
        Assert.Equal(1, SoundsNamed("Dark_Projectile_Impact"));
        Assert.True(material == null, "the projectile's material goes with it");
    }

    [Fact]
    public void Creature_WithItsRendererOnTheRootStillWalksUp()
    {
        LoadMap();
        GameObject creature = GameObject.CreatePrimitive(PrimitiveType.Capsule);
        creature.transform.position = new Vector3(8f, 0f, -8f);
        creature.AddComponent<DarkCreature>();
        creature.AddComponent<SimpleCreatureVisualAnimator>();

        Host.Wait(1f);

        Assert.True(creature.transform.position.x < 7f);
    }

    [Fact]
    public void SpawnZone_StayingInsideBringsAWaveEachInterval()
    {
        LoadMap();
        Player.position = new Vector3(-14f, 0f, -12f);

        // With a 15 s interval, nothing has spawned at 14.5 s and a wave of two has by 15.5 s.
        Host.Wait(14.5f);
        Assert.Empty(Creatures);
        Host.Wait(1f);
        Assert.Equal(2, Creatures.Length);

        foreach (DarkCreature creature in Creatures)
        {
            Object.Destroy(creature.gameObject);
        }

        // Destroying the wave doesn't stop the timer: another two arrive one interval later.
        Host.Wait(15f);
        Assert.Equal(2, Creatures.Length);
    }

    [Fact]
    public void SpawnZone_KeepsLeftoverTimeAndLeavingResetsTheTimer()
    {
        LoadMap();
        Vector3 inside = new Vector3(-14f, 0f, -12f);
        Player.position = inside;
        Host.Step();
        // Frames of 0.38 s: the first wave comes at 15.2 s, the next 14.8 s (39 frames) later.
        Time.timeScale = 0.38f * 60f;

        Host.Step(39);
        Assert.Empty(Creatures);
        Host.Step();
        Assert.Equal(2, Creatures.Length);
        ClearCreatures();
        // The 0.2 s left from the first wave plus 38 frames (14.44 s) is still short of 15; the
        // 39th frame reaches 15.02 s, so leftover time is kept.
        Host.Step(38);
        Assert.Empty(Creatures);
        Host.Step();
        Assert.Equal(2, Creatures.Length);
        ClearCreatures();

        // 30 frames build 11.4 s; leaving for 45 frames (17.1 s) would pass the interval if the
        // timer ran outside the zone.
        Host.Step(30);
        Player.position = Vector3.zero;
        Host.Step(45);
        Assert.Empty(Creatures);
        Player.position = inside;
        // Back inside, a full 40 frames are needed again, so leaving reset the timer instead of
        // keeping the 11.4 s.
        Host.Step(39);
        Assert.Empty(Creatures);
        Host.Step();
        Assert.Equal(2, Creatures.Length);
    }

    private static void ClearCreatures()
    {
        foreach (DarkCreature creature in Creatures)
        {
            Object.Destroy(creature.gameObject);
        }
    }

    [Fact]
    public void Loot_OrbsDriftToThePlayerAndGiveAllFourKinds()
    {
        LoadMap();
        PlayerHealth health = Find<PlayerHealth>();
        PlayerLootInventory loot = Find<PlayerLootInventory>();
        // Health drops from 100 to 80, so the health orb's 7 shows in the final 87.
        health.Damage(20);
        foreach (LootOrbType type in new[] { LootOrbType.Speed, LootOrbType.Jump, LootOrbType.BeamCharge, LootOrbType.Health })
        {
            // Placed 4 m ahead at 1 m height, with x shifted by each kind's enum value so the orbs
            // sit apart.
            LootOrb.Spawn(type, new Vector3((int)type - 1.5f, 1f, 4f));
        }

        Host.Wait(1.5f);

        Assert.Empty(Object.FindObjectsByType<LootOrb>());
        // One orb each gives 1.004 speed, 1.002 jump, one charge and 80 + 7 health, compared to
        // five decimals.
        Assert.Equal(1.004f, loot.SpeedMultiplier, 5);
        Assert.Equal(1.002f, loot.JumpMultiplier, 5);
        Assert.Equal(1, loot.BeamCharges);
        Assert.Equal(87, health.CurrentHealth);

        // Touching the player, the trigger and the range check both reach it in one frame.
        LootOrb.Spawn(LootOrbType.BeamCharge, Player.position + Vector3.up);
        Host.Step();
        // Two, not three: the orb is collected once although both paths reach it.
        Assert.Equal(2, loot.BeamCharges);
    }

    [Fact]
    public void Beam_GSpendsAChargeAndKillsTheCreatureInView()
    {
        LoadMap();
        PlayerLootInventory loot = Find<PlayerLootInventory>();
        loot.ApplyLoot(LootOrbType.BeamCharge);
        // 9 m ahead, beyond melee reach, so only the beam can kill it.
        DarkCreature first = Creature(new Vector3(0f, 0f, 9f));

        Host.Press("g");

        Assert.True(first == null);
        Assert.Equal(0, loot.BeamCharges);
        Assert.Equal(5, Find<PlayerCurse>().CurrentCurse);
        Assert.Equal(1, SoundsNamed("Player_Beam"));

        DarkCreature second = Creature(new Vector3(0f, 0f, 9f));
        Host.Press("g");
        Assert.True(second != null, "no charge, no beam");
    }

    [Fact]
    public void Spirit_AppearsOutOfViewAfterItsDelayAndWatchingBanishesIt()
    {
        LoadMap();
        GameObject spirit = Find<SpiritStalker>().spiritRoot;
        // A tenfold clock runs the 120 s delay in 12 s of frames.
        Time.timeScale = 10f;
        // 11.9 s at tenfold is 119 s, just short of the 120 s delay; 0.2 s more makes 121 s.
        Host.Wait(11.9f);
        Assert.False(spirit.activeSelf);
        Host.Wait(0.2f);
        Time.timeScale = 1f;

        Assert.True(spirit.activeSelf);
        Assert.Equal(1, Spirits);
        // No view line starts with Spirit, so it appeared out of sight, and each forced appearance
        // below does too.
        Assert.DoesNotContain(Host.View(), line => line.StartsWith("Spirit"));
        Assert.Equal(1, SoundsNamed("Spirit_Bell"));
        for (int i = 0; i < 10; i++)
        {
            Find<SpiritStalker>().ForceAppear();
            Assert.DoesNotContain(Host.View(), line => line.StartsWith("Spirit"));
        }

        // Turning to look at it is enough to banish it.
        Face(spirit.transform.position);

        Assert.False(spirit.activeSelf);
    }

    [Fact]
    public void Spirit_MaxHealthStageSetsFreezingBanishingAndTheKill()
    {
        LoadMap();
        SpiritStalker stalker = Find<SpiritStalker>();
        Transform spirit = stalker.spiritRoot.transform;
        PlayerHealth health = Find<PlayerHealth>();
        // Max health of 75 puts the spirit in its first stage.
        health.SacrificeMaxHealth(25);
        stalker.ForceAppear();
        Vector3 start = spirit.position;

        Host.Wait(1f);
        // Unwatched for a second, it closes in by more than 1 m.
        Assert.True(FlatDistance(spirit.position, Player.position) < FlatDistance(start, Player.position) - 1f);
        Face(spirit.position);
        Vector3 watched = spirit.position;
        // Watched, it stays frozen; 5.5 s is short of the 6 s that banishes it, and 0.6 s more
        // passes it.
        Host.Wait(5.5f);
        Assert.Equal(watched, spirit.position);
        Assert.True(spirit.gameObject.activeSelf, "75 needs 6 s of watching");
        Host.Wait(0.6f);
        Assert.False(spirit.gameObject.activeSelf);

        health.SacrificeMaxHealth(25);
        stalker.ForceAppear();
        Face(spirit.position);
        watched = spirit.position;
        Host.Wait(1f);
        // At max health 50 it moves even while watched.
        Assert.NotEqual(watched, spirit.position);
        // Capped at 900 frames so the test ends even if the kill never comes.
        for (int i = 0; i < 900 && !health.IsDead; i++)
        {
            Host.Step();
        }

        Assert.True(health.IsDead, "at 50 it keeps chasing while watched and kills on reaching");
    }

    [Fact]
    public void Spirit_TimesOutAndComesInPairsPastTheCurseThreshold()
    {
        LoadMap();
        SpiritStalker stalker = Find<SpiritStalker>();
        // A curse of 30 is past the threshold for pairs.
        Find<PlayerCurse>().AddCurse(30);
        stalker.ForceAppear();
        Assert.Equal(2, Spirits);

        Time.timeScale = 10f;
        // At tenfold, 10.4 s is 104 s with both spirits present; 0.2 s more makes 106 s and both
        // have timed out.
        Host.Wait(10.4f);
        Assert.Equal(2, Spirits);
        Host.Wait(0.2f);

        Assert.Equal(0, Spirits);
    }

    [Fact]
    public void Curse_DeathsRaiseItOnTheHudAndPastFiftyHallucinationsCome()
    {
        LoadMap();
        PlayerCurse curse = Find<PlayerCurse>();
        curse.AddCurse(45);
        // Past the latest hallucination time (120 + 24 s), still below the threshold.
        Time.timeScale = 10f;
        // 14.5 s at tenfold is 145 s, past the 144 s noted above, with no hallucination sound yet.
        Host.Wait(14.5f);
        Time.timeScale = 1f;
        Assert.Equal(0, SoundsNamed("Curse_Hallucination"));

        Creature(Player.position + Player.forward * 1.8f);
        Host.Press("mouse");
        Host.Wait(0.6f);
        Host.Press("mouse");
        Host.Step();

        // 45 plus 5 for the kill makes 50, which shows on the HUD and brings the first
        // hallucination.
        Assert.Equal(50, curse.CurrentCurse);
        Assert.True(Drew("Проклятье 50/100"));
        Assert.Equal(1, SoundsNamed("Curse_Hallucination"));
    }
}
