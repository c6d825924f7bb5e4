/*
 * Checks the level's kill zone, falls, plates, teleport pads, target, impact sound and finish.
 * Each test enters a scene through the base class's Start, moves named objects or the player by
 * setting positions directly, runs idle frames with Step, and then asserts on positions, active
 * flags, PlayerPrefs and the captured console text. Each test runs in a fresh instance, so it gets
 * its own PlayerPrefs file and saved progress starts over. Place and OnStartPlatform are the
 * shared helpers.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The level's triggers, falls and collisions, through the stand-in's physics.
/// </summary>
public class LevelTests : GameTest
{
    /// <summary>
    /// Teleports a named object by writing its transform, with no travel in between; an unknown
    /// name makes Find return null, and the property access then throws.
    /// </summary>
    static void Place(string name, Vector3 position) => Find(name).transform.position = position;

    /// <summary>
    /// Accepts positions in a box around the origin, with |x| and |z| under 1.5 and |y| under 0.6:
    /// (0, 0.5, 0) passes, while (8, 0, 10) fails on x and (0, -2, 0) fails on y.
    /// </summary>
    static bool OnStartPlatform(GameObject g) =>
        Mathf.Abs(g.transform.position.x) < 1.5f && Mathf.Abs(g.transform.position.z) < 1.5f && Mathf.Abs(g.transform.position.y) < 0.6f;

    [Fact]
    public void Player_walked_off_the_edge_is_put_back_on_the_start_platform()
    {
        Start(1);
        // Eighty frames of A carry the player off the platform's side; the check below zero proves
        // the fall began before recovery is tested.
        Step("A 80");
        Assert.True(Player.transform.position.y < 0f);

        // Ninety idle frames give the fall handling time to return the player.
        Step("90");

        Assert.True(OnStartPlatform(Player));
    }

    [Fact]
    public void Kill_zone_puts_the_player_back_at_the_start_and_reloads_the_level()
    {
        Start(1);
        // The old Floor reference is kept so the test can show the reload destroyed it, because ==
        // reports a destroyed object as null, while a new object named Floor exists.
        GameObject floor = Find("Floor");
        // (8, 0, 10) is the spot both kill-zone tests use to put something inside the zone.
        Player.transform.position = new Vector3(8f, 0f, 10f);

        Step("40");

        Assert.Contains("Player entered KillZone!", output.ToString());
        Assert.True(OnStartPlatform(Player));
        Assert.True(floor == null);
        Assert.NotNull(Find("Floor"));
    }

    [Fact]
    public void Cube_dropped_into_the_kill_zone_reloads_the_level()
    {
        Start(1);
        Place("Cube1", new Vector3(8f, 0f, 10f));

        Step("40");

        // Cube1 is looked up again after the reload, because the old reference belongs to the
        // destroyed scene.
        Assert.Equal(new Vector3(-0.5f, 0.5f, 4f), Find("Cube1").transform.position);
    }

    [Fact]
    public void Pressure_plate_shows_the_door_while_a_cube_set_down_sliding_stays_on_it()
    {
        Start(1);
        // The door is read from the plate's linkedObject, so the test follows whatever object the
        // plate drives.
        GameObject door = Find("Plate").GetComponent<ActivationPlatform>().linkedObject;
        Assert.False(door.activeSelf);

        // Cube2 is set down with a sideways speed of 0.2 on x and slides during the 600 frames;
        // the door must still be shown at the end, so the cube settled while still on the plate.
        Place("Cube2", new Vector3(3f, 0.5f, 8f));
        Find("Cube2").GetComponent<Rigidbody>().velocity = new Vector3(0.2f, 0f, 0f);
        Step("600");
        Assert.True(door.activeSelf);
        Assert.Contains("sound: plate", output.ToString());

        // Moving Cube2 to z 5 takes it off the plate, and five frames are enough to hide the door
        // again.
        Place("Cube2", new Vector3(3f, 0.5f, 5f));
        Step("5");
        Assert.False(door.activeSelf);
    }

    [Fact]
    public void Paired_plates_show_the_gate_only_while_both_are_occupied()
    {
        Start(1);
        GameObject gate = Find("PlateA").GetComponent<NewActivationPlatform>().linkedObject;

        // Cube1 alone leaves the gate hidden, Cube3 added shows it, and moving Cube1 away hides it
        // again, so the gate shows only in the state where both plates are occupied.
        Place("Cube1", new Vector3(-4f, 0.5f, 10f));
        Step("5");
        Assert.False(gate.activeSelf);

        Place("Cube3", new Vector3(-1.5f, 0.5f, 10f));
        Step("5");
        Assert.True(gate.activeSelf);

        Place("Cube1", new Vector3(-0.5f, 0.5f, 4f));
        Step("5");
        Assert.False(gate.activeSelf);
    }

    [Fact]
    public void Spawn_plate_swaps_its_groups_while_occupied_and_back_to_their_rest_state()
    {
        // The second pass has the spawn group shown at rest, so an occupied plate hides it.
        foreach (bool spawnHiddenAtRest in new[] { true, false })
        {
            // Enter is called without Start's frames so the flag can be set before the first
            // frames apply the plate's rest state.
            PlayMode.Enter(1);
            var plate = Find("SpawnPlate").GetComponent<DoubleActivationPlatform>();
            plate.disableSpawnGroupInitially = spawnHiddenAtRest;
            PlayMode.Frame(5);
            GameObject bridge = plate.objectsToSpawn[0], wall = plate.objectsToDespawn[0];
            // With spawnHiddenAtRest true the bridge starts hidden and the wall shown; the false
            // pass expects the reverse.
            Assert.Equal(!spawnHiddenAtRest, bridge.activeSelf);
            Assert.Equal(spawnHiddenAtRest, wall.activeSelf);

            // (-3.5, 0.5, 19) puts Cube4 on the plate, and (-5.2, 0.5, 19) below takes it off.
            Place("Cube4", new Vector3(-3.5f, 0.5f, 19f));
            Step("5");
            Assert.Equal(spawnHiddenAtRest, bridge.activeSelf);
            Assert.Equal(!spawnHiddenAtRest, wall.activeSelf);

            Place("Cube4", new Vector3(-5.2f, 0.5f, 19f));
            Step("5");
            Assert.Equal(!spawnHiddenAtRest, bridge.activeSelf);
            Assert.Equal(spawnHiddenAtRest, wall.activeSelf);
        }
    }

    [Fact]
    public void Finishing_level_one_on_a_new_game_saves_and_loads_level_two_at_its_start_and_a_replay_keeps_higher_progress()
    {
        Start(1);
        Finish();

        Assert.Equal("Level2", Scene);
        // A new game has no UnlockedLevel, so finishing level one stores 2.
        Assert.Equal(2, PlayerPrefs.GetInt("UnlockedLevel"));
        Assert.True(OnStartPlatform(Player));

        // Writing 4 before replaying level one checks that the save keeps the larger value instead
        // of writing 2 again.
        PlayerPrefs.SetInt("UnlockedLevel", 4);
        Start(1);
        Finish();
        Assert.Equal(4, PlayerPrefs.GetInt("UnlockedLevel"));
    }

    [Fact]
    public void Last_finish_loads_the_fireworks_without_the_aim_canvas_and_frees_the_cursor()
    {
        Start(6);
        Finish();

        Assert.Equal("Fireworks", Scene);
        Assert.True(PersistentAimCanvas.Instance == null);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void Teleport_pad_moves_the_player_to_the_linked_pad_and_not_straight_back()
    {
        Start(1);
        // The pad's trigger reaches up to where the player arrives, and each frame takes several
        // physics steps.
        Find("PadB").GetComponent<BoxCollider>().size = new Vector3(2f, 3f, 2f);
        Time.fixedDeltaTime = 0.005f;
        Player.transform.position = Find("PadA").transform.position;

        // After forty frames the player must stand at x 3, z 28.1, each checked to one decimal.
        Step("40");
        Assert.Equal(3f, Player.transform.position.x, 1);
        Assert.Equal(28.1f, Player.transform.position.z, 1);

        // Ninety more frames inside PadB's enlarged trigger must leave z unchanged, so arriving on
        // a linked pad does not send the player back.
        Step("90");
        Assert.Equal(28.1f, Player.transform.position.z, 1);
    }

    [Fact]
    public void Teleport_to_start_pad_moves_the_player_to_the_start_platform()
    {
        Start(1);
        Player.transform.position = Find("StartPad").transform.position;

        Step("40");

        Assert.True(OnStartPlatform(Player));
    }

    [Fact]
    public void Target_hit_plays_its_sound_and_effect_once_until_it_rearms()
    {
        Start(1);
        // Cube2 dropped from y 2 at x 4.5, z 15 hits the target, which gives one effect and one
        // hit sound.
        Place("Cube2", new Vector3(4.5f, 2f, 15f));
        Step("30");
        Assert.Single(Effects());
        Assert.Equal(1, Count("sound: hit"));

        // Cube3 is dropped on the same spot at once, and the counts stay at one because the target
        // has not rearmed yet.
        Place("Cube2", new Vector3(4.5f, 0.5f, 11f));
        Place("Cube3", new Vector3(4.5f, 2f, 15f));
        Step("30");
        Assert.Single(Effects());
        Assert.Equal(1, Count("sound: hit"));

        // After ninety idle frames the target has rearmed, so Cube1's hit raises the total count
        // of hit sounds in the output to 2, while still only one effect object exists.
        Step("90");
        Place("Cube3", new Vector3(4.5f, 0.5f, 11f));
        Place("Cube1", new Vector3(4.5f, 2f, 15f));
        Step("30");
        Assert.Single(Effects());
        Assert.Equal(2, Count("sound: hit"));
    }

    /// <summary>
    /// Finds spawned effects by their clone name, which Instantiate forms from the prefab name plus
    /// "(Clone)".
    /// </summary>
    static ParticleSystem[] Effects() =>
        UnityEngine.Object.FindObjectsOfType<ParticleSystem>().Where(p => p.name == "TargetVFX(Clone)").ToArray();

    [Fact]
    public void Cube_falling_onto_the_floor_makes_an_impact_sound_at_the_contact_point_for_two_seconds()
    {
        Start(1);
        // Cube2 is released 3 units above the floor at x 2.5, z 5, so it lands at the printed
        // contact point (2.50, 0.00, 5.00).
        Place("Cube2", new Vector3(2.5f, 3f, 5f));

        Step("50");
        GameObject sound = Find("ImpactSound");
        Assert.NotNull(sound);
        Assert.Equal(0f, sound.transform.position.y, 2);
        Assert.Contains("sound: impact at (2.50, 0.00, 5.00)", output.ToString());

        // After 120 more frames the ImpactSound object must be gone, which meets the two-second
        // life named in the test.
        Step("120");
        Assert.Null(Find("ImpactSound"));
    }
}
