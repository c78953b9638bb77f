/*
 * Builds the main map from primitives and the game's components, in a fixed order: ground and
 * floor, the HUD object, the player with its camera, hold point and hands, then the demon and
 * scroll, the gem puzzle, the wall with its ledge, the creatures' trigger zone, the stalker and
 * the grail. Box is the shared helper for every cube. Gem and Socket return the components that
 * BuildGemPuzzle ties together, so each socket requires its own gem and the group opens the door.
 */
using UnityEngine;

/// <summary>
/// The main map, built from the game's own components. The player spawns at the origin looking north
/// (+Z): the demon stands on the stone floor ahead, the scroll lies to the west, the gems, their
/// sockets and the door are to the east, the wall with its ledge is behind, the creatures' zone is to
/// the south-west and the grail to the north-west.
/// </summary>
public static class MainMapScene
{
    /// <summary>
    /// The controller treats its transform as the feet, and the grass top lies at y 0, so the
    /// player starts standing on it.
    /// </summary>
    public static readonly Vector3 PlayerSpawn = Vector3.zero;
    /// <summary>
    /// Same x and z as the scroll pedestal built in BuildDemonAndScroll.
    /// </summary>
    public static readonly Vector3 ScrollPosition = new Vector3(-5f, 1.55f, 0f);
    public static readonly Vector3 RedSocketPosition = new Vector3(7f, 1.1f, 1f);
    public static readonly Vector3 BlueSocketPosition = new Vector3(7f, 1.1f, -1f);
    /// <summary>
    /// The wall is centred at z -8 with depth 2 and height 2.2, so this point is its top front edge
    /// (z -7, y 2.2). Seen from feet at y 0, that height falls inside the controller's default
    /// ledge range of 1 to 2.6.
    /// </summary>
    public static readonly Vector3 LedgePosition = new Vector3(0f, 2.2f, -7f);
    /// <summary>
    /// With the 10 by 4 by 10 trigger box below, the zone spans x -19 to -9, y 0 to 4 and z -17 to
    /// -7.
    /// </summary>
    public static readonly Vector3 SpawnZoneCenter = new Vector3(-14f, 2f, -12f);
    public static readonly Vector3 GrailPosition = new Vector3(-6f, 0.9f, 10f);

    public static void Build()
    {
        // The cube is centred at y -0.5 with height 1, so its top is at y 0.
        Box("Grass_Ground", new Vector3(0f, -0.5f, 0f), new Vector3(100f, 1f, 100f));
        // Its top is at y 0.01, just above the grass, and it covers z 6 to 14 under the demon at z
        // 12.
        Box("Stone_Floor", new Vector3(0f, -0.49f, 10f), new Vector3(8f, 1f, 8f));

        // The HUD comes first, so TamplierHUD.Instance is set when the player's parts look for it.
        GameObject hud = new GameObject("HUD");
        hud.AddComponent<TamplierHUD>();
        hud.AddComponent<TamplierAmbientAudio>();

        BuildPlayer();
        BuildDemonAndScroll();
        BuildGemPuzzle();

        GameObject wall = Box("Stone_Wall", new Vector3(0f, 1.1f, -8f), new Vector3(6f, 2.2f, 2f));
        GameObject ledge = new GameObject("Wall_Ledge");
        // The ledge keeps its world position through SetParent, and its position is then set in
        // world space, so the wall's scale does not move it.
        ledge.transform.SetParent(wall.transform, true);
        ledge.transform.position = LedgePosition;
        ledge.AddComponent<LedgeGrabPoint>();

        GameObject zone = new GameObject("Dark_Spawn_Zone");
        zone.transform.position = SpawnZoneCenter;
        BoxCollider zoneBox = zone.AddComponent<BoxCollider>();
        zoneBox.isTrigger = true;
        zoneBox.size = new Vector3(10f, 4f, 10f);
        zone.AddComponent<DarkCreatureSpawnZone>();

        // No position is set, so it stays at the origin.
        new GameObject("Spirit_Stalker").AddComponent<SpiritStalker>();

        GameObject grail = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        grail.name = "Grail";
        grail.transform.position = GrailPosition;
        grail.transform.localScale = new Vector3(0.35f, 0.45f, 0.35f);
        grail.AddComponent<GrailEndingInteractable>();
    }

    private static void BuildPlayer()
    {
        GameObject player = new GameObject("Player");
        player.transform.position = PlayerSpawn;
        player.AddComponent<TamplierThirdPersonController>();
        player.AddComponent<PlayerHealth>();
        player.AddComponent<PlayerCurse>();
        player.AddComponent<PlayerLootInventory>();
        player.AddComponent<PlayerActionAudio>();
        player.AddComponent<PlayerDemonInteractor>();
        player.AddComponent<PlayerScrollInteractor>();
        // The reference is kept so the hold point made below can be assigned to it.
        PlayerPickupInteractor pickup = player.AddComponent<PlayerPickupInteractor>();
        player.AddComponent<PlayerMeleeAttack>();
        player.AddComponent<TamplierPauseMenu>();
        player.AddComponent<TamplierScreenEffects>();

        GameObject eye = new GameObject("Main Camera");
        // This tag is the one that Camera.main looks up.
        eye.tag = "MainCamera";
        eye.transform.SetParent(player.transform, false);
        // The eye sits 1.6 above the feet, below the controller's 1.8 body height.
        eye.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        eye.AddComponent<Camera>();
        eye.AddComponent<AudioListener>();

        // The hold point sits low and ahead of the eye, so a carried gem reaches a socket at chest
        // height.
        GameObject hold = new GameObject("Hold_Point");
        hold.transform.SetParent(eye.transform, false);
        // Looking level, this is y 1.6 - 0.35 = 1.25 and 0.3 ahead. That lies inside a socket
        // trigger centred at 1.1 with radius 0.4, which spans 0.7 to 1.5.
        hold.transform.localPosition = new Vector3(0f, -0.35f, 0.3f);
        pickup.holdPoint = hold.transform;

        GameObject hands = new GameObject("Hands");
        hands.transform.SetParent(eye.transform, false);
        hands.AddComponent<FirstPersonHandsRig>();
    }

    private static void BuildDemonAndScroll()
    {
        GameObject demon = GameObject.CreatePrimitive(PrimitiveType.Capsule);
        demon.name = "Demon";
        // The capsule primitive is 2 high, so centred at y 1 its base rests on the floor.
        demon.transform.position = new Vector3(0f, 1f, 12f);
        demon.AddComponent<DemonDialogue>();

        Box("Scroll_Pedestal", new Vector3(-5f, 0.5f, 0f), new Vector3(0.6f, 1f, 0.6f));
        GameObject scroll = Box("Scroll", ScrollPosition, new Vector3(0.1f, 0.3f, 0.45f));
        scroll.AddComponent<ScrollReadable>().allowMouseClick = true;
    }

    private static void BuildGemPuzzle()
    {
        // At radius 0.2 the gem rests on the ground top at y 0. Its z matches the socket it
        // belongs to.
        PuzzleCarryable red = Gem("Gem_Red", new Vector3(3f, 0.2f, 1f));
        PuzzleCarryable blue = Gem("Gem_Blue", new Vector3(3f, 0.2f, -1f));

        // The door is past the sockets at x 7 and covers z -1.5 to 1.5 and y 0 to 3.
        GameObject door = Box("Puzzle_Door", new Vector3(10f, 1.5f, 0f), new Vector3(0.4f, 3f, 3f));
        PuzzleDoorMover mover = door.AddComponent<PuzzleDoorMover>();

        GameObject group = new GameObject("Gem_Puzzle");
        SocketPuzzleGroup puzzle = group.AddComponent<SocketPuzzleGroup>();
        // Each socket is given its own gem as the required item, red then blue.
        puzzle.sockets = new[] { Socket("Socket_Red", RedSocketPosition, red), Socket("Socket_Blue", BlueSocketPosition, blue) };
        puzzle.doorsToOpen = new[] { mover };
    }

    private static PuzzleCarryable Gem(string name, Vector3 position)
    {
        GameObject gem = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        gem.name = name;
        gem.transform.position = position;
        // The sphere primitive is 1 across, so this gives a 0.4 diameter.
        gem.transform.localScale = Vector3.one * 0.4f;
        // The Rigidbody makes the gem a physics body, so it falls and can be pushed.
        gem.AddComponent<Rigidbody>();
        return gem.AddComponent<PuzzleCarryable>();
    }

    private static PlacementSocket Socket(string name, Vector3 position, PuzzleCarryable required)
    {
        // The pedestal is position.y - 0.2 tall and centred at half that, so its base is at y 0.
        // For y 1.1 it is 0.9 tall with its top at 0.9, 0.2 below the trigger centre.
        Box(name + "_Pedestal", new Vector3(position.x, (position.y - 0.2f) * 0.5f, position.z), new Vector3(0.6f, position.y - 0.2f, 0.6f));
        GameObject socket = new GameObject(name);
        socket.transform.position = position;
        SphereCollider trigger = socket.AddComponent<SphereCollider>();
        trigger.isTrigger = true;
        trigger.radius = 0.4f;
        PlacementSocket placement = socket.AddComponent<PlacementSocket>();
        placement.requiredItem = required;
        return placement;
    }

    private static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        // The cube primitive is 1 unit on each side and has its own BoxCollider, so the scale
        // equals the size in world units and the box is solid.
        GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
        box.name = name;
        box.transform.position = position;
        box.transform.localScale = size;
        return box;
    }
}
