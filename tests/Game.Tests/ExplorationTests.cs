/*
 * Drives the main map through the test host's simulated keys, mouse turns and frame steps, then
 * checks the player's position, camera, sounds, drawn text and object state against expected
 * numbers. Every test begins with LoadMap on an engine the GameTest base has reset, so positions
 * are measured from the map's starting layout. Sound counts add up over a whole test, so some
 * checks compare against a count taken earlier rather than from zero.
 */
using UnityEngine;
using Xunit;

public class ExplorationTests : GameTest
{
    /// <summary>
    /// Returns the straight-line distance between the start and the end of a hold, including the
    /// extra frame HoldFor steps after release; because Vector3.Distance also counts height, this
    /// equals ground distance only on level floor.
    /// </summary>
    private static float WalkFor(string key, float seconds)
    {
        Vector3 start = Player.position;
        HoldFor(key, seconds);
        return Vector3.Distance(start, Player.position);
    }

    [Fact]
    public void Moving_WalksSprintsJumpsAndLooksWithFootstepsAndHands()
    {
        LoadMap();
        // A pitch of 20 leaves the camera looking down, so forward.y is -sin(20°) ≈ -0.342,
        // checked to three places; the turn back afterwards points the walk below along +z again.
        TurnDegrees(90f, 20f);
        Assert.Equal(90f, Player.eulerAngles.y, 1);
        Assert.Equal(-Mathf.Sin(20f * Mathf.Deg2Rad), Camera.main.transform.forward.y, 3);
        TurnDegrees(-90f, -20f);

        Transform hands = Named("Hands_Root").transform;
        float swing = 0f;
        Host.Hold("w");
        for (int i = 0; i < 60; i++)
        {
            Host.Step();
            // The largest distance of the hands' local z from 0.74 over the 60 frames measures the
            // bob; a still hand would keep it near zero.
            swing = Mathf.Max(swing, Mathf.Abs(hands.localPosition.z - 0.74f));
        }

        Host.Release("w");
        Host.Step();
        Assert.InRange(Player.position.z, 2.8f, 3.5f);
        Assert.True(swing > 0.01f, "the hands bob while walking");
        Assert.True(SoundsNamed("Footstep_Grass") > 0);

        Host.Hold("shift");
        // Sprinting for one second covers 5.2 to 6.1 m; starting near z 3, that carries the player
        // past z 6 onto stone.
        Assert.InRange(WalkFor("w", 1f), 5.2f, 6.1f);
        Host.Release("shift");
        Assert.True(SoundsNamed("Footstep_Stone") > 0, "the stone floor starts at z 6");

        // The landing count is taken now because landings earlier in the test already count; the
        // jump must add exactly one.
        int landings = SoundsNamed("Player_Land");
        Host.Press("space");
        float top = 0f;
        for (int i = 0; i < 60; i++)
        {
            Host.Step();
            top = Mathf.Max(top, Player.position.y);
        }

        Assert.Equal(1, SoundsNamed("Player_Jump"));
        Assert.InRange(top, 1.05f, 1.15f);
        Assert.Equal(landings + 1, SoundsNamed("Player_Land"));
        // Two decimal places accept a resting height of about 0.01, so the player has settled back
        // on the ground.
        Assert.Equal(0.01f, Player.position.y, 2);
    }

    [Fact]
    public void Ledge_JumpAtTheWallHangsThenClimbsOntoTheTop()
    {
        LoadMap();
        // Facing -z, the player walks toward the wall whose edge is at z -7, then jumps at it
        // while still moving.
        TurnDegrees(180f);
        Host.Hold("w");
        Host.Wait(2.5f);
        Host.Press("space");
        Host.Wait(0.3f);
        Host.Release("w");
        Host.Wait(0.3f);
        // LedgeGrabPoint hangs the body 1.08 below and 0.42 out from the edge at (0, 2.2, -7).
        Assert.Equal(1.12f, Player.position.y, 2);
        Assert.Equal(-6.58f, Player.position.z, 2);

        Host.Press("w");
        Host.Wait(1f);
        Assert.Equal(2.2f, Player.position.y, 2);
        // Pressing w while hanging lifts the body to the top at height 2.2 and carries it past the
        // edge, so z lies between -9 and -7.3.
        Assert.InRange(Player.position.z, -9f, -7.3f);
    }

    [Fact]
    public void DemonDeal_CostsMaxHealthForTheHintThenRepeatsIt()
    {
        LoadMap();
        PlayerHealth health = Find<PlayerHealth>();
        HoldFor("w", 3f);
        Host.Press("e");
        Assert.True(Drew("Я знаю, куда ведет первый след"));

        Assert.True(Host.Click("Принять (-25 max HP)"));
        // Accepting costs 25 of the starting 100 max health, leaving 75.
        Assert.Equal(75, health.MaxHealth);
        Host.Step();
        Assert.True(Drew("Иди к крепости"));
        Assert.True(Host.Click("Продолжить"));

        // Talking again repeats the hint; with no accept button shown, max health stays at 75.
        Host.Press("e");
        Assert.True(Drew("Ты уже заплатил за этот след"));
        Assert.False(Drew("Принять"));
        Assert.Equal(75, health.MaxHealth);
    }

    [Fact]
    public void Sacrifice_IsRefusedBelowTheMinimumMaxHealthAndChangesNothing()
    {
        LoadMap();
        PlayerHealth health = Find<PlayerHealth>();
        // 100 - 60 leaves max health at 40, and current health drops to match it.
        Assert.True(health.SacrificeMaxHealth(60));
        Assert.Equal(40, health.CurrentHealth);

        Player.position = new Vector3(0f, 0f, 10f);
        Host.Press("e");
        Host.Press("enter");
        Assert.True(Drew("слишком мало жизни"));
        Assert.Equal(40, health.MaxHealth);
        // The refused deal leaves both max health and the demon's hint flag untouched.
        Assert.False(Find<DemonDialogue>().HasGivenHint);

        // Exactly the floor is allowed; one more point is not.
        Assert.True(health.SacrificeMaxHealth(15));
        // 40 - 15 = 25 is accepted, so 25 is allowed; 25 - 1 = 24 is refused, and both values stay
        // at 25.
        Assert.False(health.SacrificeMaxHealth(1));
        Assert.Equal(25, health.MaxHealth);
        Assert.Equal(25, health.CurrentHealth);
    }

    [Fact]
    public void Scroll_EShowsItsTextOnTheParchmentAndEnterCloses()
    {
        LoadMap();
        GameObject scroll = Named("Scroll");
        TurnDegrees(-90f);
        HoldFor("w", 1f);
        Host.Press("e");
        Assert.True(Drew("Чернила дрожат на ветхом пергаменте"));
        Assert.True(Drew("rgba(0.78,0.66,0.43,0.96)"), "parchment colour");
        // Reading the scroll also deactivates its object in the world.
        Assert.False(scroll.activeSelf);

        Host.Press("enter");
        Assert.False(Drew("Чернила"));
        // Closing the text also clears the HUD's open-dialogue flag.
        Assert.False(TamplierHUD.Instance.IsDialogueOpen);
    }

    [Fact]
    public void Scroll_LeftClickReadsItAndEscapeCloses()
    {
        LoadMap();
        TurnDegrees(-90f);
        HoldFor("w", 1f);
        // A left click reads the scroll, just as e does.
        Host.Press("mouse");
        Assert.True(Drew("Чернила дрожат"));

        Host.Press("escape");
        Assert.False(Drew("Чернила"));
        Assert.False(TamplierHUD.Instance.IsDialogueOpen);
    }

    [Fact]
    public void GemPuzzle_BothGemsInTheirSocketsSinkTheDoor()
    {
        LoadMap();
        PuzzleCarryable red = Named("Gem_Red").GetComponent<PuzzleCarryable>();
        PuzzleCarryable blue = Named("Gem_Blue").GetComponent<PuzzleCarryable>();
        TurnDegrees(90f);
        // Standing at x 1.8 and facing +x after the turn puts the red gem within reach of f.
        Player.position = new Vector3(1.8f, 0f, 1f);
        Host.Press("f");
        Assert.True(red.IsHeld);
        Host.Press("q");
        Assert.False(red.IsHeld);
        Assert.Equal(1, SoundsNamed("Object_Drop"));
        Host.Press("f");
        HoldFor("w", 2f);
        Host.Press("f");
        Assert.True(red.IsPlaced);
        // Taken back out of its locking socket and dropped, it falls again.
        red.canBePickedUpWhenPlaced = true;
        Host.Press("f");
        Host.Press("q");
        // After the drop the body is non-kinematic and uses gravity, so the physics engine moves
        // it again.
        Assert.Equal((false, true), (red.GetComponent<Rigidbody>().isKinematic, red.GetComponent<Rigidbody>().useGravity));
        Host.Step();
        // One physics step inside the socket's trigger is enough for the socket to take the gem
        // back.
        Assert.True(red.IsPlaced, "dropped inside the socket, it snaps back in");

        Player.position = new Vector3(1.8f, 0f, -1f);
        Host.Press("f");
        HoldFor("w", 2f);
        Host.Press("f");
        Assert.True(blue.IsPlaced);
        Assert.Equal(2, SoundsNamed("Object_Place"));

        Host.Wait(2f);
        // Once both gems are placed, two seconds lower the door from its closed height of 1.5 to
        // -2.5.
        Assert.Equal(-2.5f, Named("Puzzle_Door").transform.position.y, 2);
    }

    [Fact]
    public void Socket_RefusesTheWrongGemAndOneOutOfReach()
    {
        LoadMap();
        PlacementSocket redSocket = Named("Socket_Red").GetComponent<PlacementSocket>();
        PuzzleCarryable red = Named("Gem_Red").GetComponent<PuzzleCarryable>();
        PuzzleCarryable blue = Named("Gem_Blue").GetComponent<PuzzleCarryable>();
        TurnDegrees(90f);
        Player.position = new Vector3(1.8f, 0f, -1f);
        Host.Press("f");
        // Holding the blue gem, the player is moved beside the red socket, where f lets it go.
        Player.position = new Vector3(6.3f, 0f, 1f);
        Host.Press("f");
        // Dropped inside the red socket's trigger, the blue gem is still refused.
        Host.Wait(0.2f);
        Assert.False(blue.IsHeld);
        Assert.False(blue.IsPlaced);
        Assert.False(redSocket.IsOccupied);

        Player.position = new Vector3(1.8f, 0f, 1f);
        Host.Press("f");
        Assert.True(red.IsHeld);
        Player.position = new Vector3(5f, 0f, 1f);
        // At x 5 the socket is out of reach, so f only releases the gem, and the door stays at its
        // closed 1.5.
        Host.Press("f");
        Host.Wait(0.2f);
        Assert.False(red.IsPlaced);
        Assert.False(redSocket.IsOccupied);
        Assert.Equal(1.5f, Named("Puzzle_Door").transform.position.y, 2);
    }

    [Fact]
    public void Controller_WallsDialoguePauseAndDisablingStopWalking()
    {
        LoadMap();
        TurnDegrees(180f);
        HoldFor("w", 3f);
        // Three seconds toward the wall stop the player near z -6.6; the wall holds the body in
        // front of the edge at -7.
        Assert.InRange(Player.position.z, -6.7f, -6.5f);

        TurnDegrees(180f);
        TamplierHUD.Instance.ShowScroll("t", "b");
        // With a scroll open, holding w moves the player nowhere, checked to three places.
        Assert.Equal(0f, WalkFor("w", 0.5f), 3);
        Host.Press("enter");
        Host.Press("escape");
        Assert.True(TamplierPauseMenu.IsPaused);
        // Enter closes the scroll and escape opens the pause menu, which also stops walking.
        Assert.Equal(0f, WalkFor("w", 0.5f), 3);
        Host.Press("escape");
        Find<TamplierThirdPersonController>().enabled = false;
        // After a second escape resumes the game, disabling the controller by itself is enough to
        // stop movement.
        Assert.Equal(0f, WalkFor("w", 0.5f), 3);
    }

    [Fact]
    public void Crouch_LowersTheCameraAndSlowsWalking()
    {
        LoadMap();
        Host.Hold("ctrl");
        Host.Wait(0.5f);
        Assert.InRange(Camera.main.transform.localPosition.y, 1f, 1.05f);
        // Crouched, the camera sits at about 1.0 instead of about 1.57, and a one-second walk
        // covers only 1.4 to 1.8 m.
        Assert.InRange(WalkFor("w", 1f), 1.4f, 1.8f);
        Host.Release("ctrl");
        Host.Wait(0.6f);
        Assert.InRange(Camera.main.transform.localPosition.y, 1.55f, 1.6f);
    }

    [Fact]
    public void Slope_SteepGroundCarriesThePlayerDownhill()
    {
        LoadMap();
        // A sphere 5 m in radius; at 60 degrees from its top the ground is steeper than 45.
        GameObject hill = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        hill.transform.position = new Vector3(20f, -1f, 0f);
        hill.transform.localScale = Vector3.one * 10f;
        // A Unity sphere primitive has diameter 1, so scale 10 gives radius 5. From the centre
        // (20, -1), the point 60° from the top is at x 20 + 5·sin60 ≈ 24.33 and y -1 + 5·cos60 =
        // 1.5.
        Player.position = new Vector3(24.33f, 1.5f, 0f);
        Host.Step(30);
        Assert.True(Player.position.x > 25f, "slid outward");
        Assert.True(Player.position.y < 1f, "and down");
    }
}
