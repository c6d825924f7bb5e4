/*
 * Exercises the player's walking, running, jumping and camera orbit, the telekinesis grab, throw
 * and fix, endurance, outline materials and grab refusals. Each test feeds input lines to Step and
 * reads positions, components, the console text and shared state. A line lists the held keys or
 * buttons, optional axis values such as MouseX=1.5 or Scroll=0.2, and a frame count, so "Mouse1
 * Mouse0 1" holds both buttons for one frame. The hold is read from the player's
 * TelekinesisController, endurance from the EnduranceManager singleton, and fixed cubes from
 * ObjectMaterialSwitcher.fixedObjects, which tests also change through FixObject and UnfixObject.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's jobs, driven through the example's input lines.
/// </summary>
public class PlayerTests : GameTest
{
    static TelekinesisController Telekinesis => Player.GetComponent<TelekinesisController>();
    static float Endurance => EnduranceManager.Instance.currentEndurance;
    static Rigidbody Body(string name) => Find(name).GetComponent<Rigidbody>();
    static string[] Materials(string name) => Find(name).GetComponent<Renderer>().materials.Select(m => m.name).ToArray();
    /// <summary>
    /// Maps Euler angles in the 0–360 range to signed ones, so a pitch stored as 330 reads as -30.
    /// </summary>
    static float Signed(float angle) => angle > 180f ? angle - 360f : angle;

    [Fact]
    public void W_walks_LeftShift_runs_and_Space_jumps_back_onto_the_floor()
    {
        Start(1);
        Player.transform.position = new Vector3(1f, 0f, 0f);
        var movement = Player.GetComponent<PlayerMovement>();
        var animator = Player.GetComponentInChildren<Animator>();

        // From (1, 0, 0), thirty frames of W reach z 2.5 and thirty more with LeftShift reach 6.5,
        // so running covers 4 units where walking covered 2.5.
        Step("W 30");
        Assert.Equal(2.5f, Player.transform.position.z, 1);
        Assert.True(movement.walkAudio.isPlaying);
        Assert.True(animator.GetBool("IsMoving"));

        Step("W LeftShift 30");
        Assert.Equal(6.5f, Player.transform.position.z, 1);
        Assert.True(movement.runAudio.isPlaying);
        Assert.False(movement.walkAudio.isPlaying);
        Assert.True(animator.GetBool("IsRunning"));

        // One frame of Space and ten idle frames must lift the player above 0.5 and stop the run
        // audio while airborne; sixty more bring y back to 0 with IsGrounded set.
        Step("Space 1");
        Step("10");
        Assert.True(Player.transform.position.y > 0.5f);
        Assert.False(movement.runAudio.isPlaying);
        Step("60");
        Assert.Equal(0f, Player.transform.position.y, 2);
        Assert.True(animator.GetBool("IsGrounded"));
    }

    [Fact]
    public void Mouse_orbits_the_camera_with_pitch_kept_within_limits_and_W_follows_its_facing()
    {
        Start(1);
        Transform cam = Camera.main.transform;

        // MouseX 1.5 for thirty frames turns the camera to yaw 90; MouseY -5 pushes pitch to 75
        // and no further, and the idle frames let it settle.
        Step("MouseX=1.5 30");
        Step("MouseY=-5 30");
        Step("90");
        Assert.Equal(90f, cam.eulerAngles.y, 0);
        Assert.Equal(75f, cam.eulerAngles.x, 0);

        // The opposite push stops at -30, which is read through Signed.
        Step("MouseY=5 60");
        Step("90");
        Assert.Equal(-30f, Signed(cam.eulerAngles.x), 0);

        // With yaw 90, W moves the player along +x, so x reaches 2.5 while z stays 0.
        Step("W 30");
        Assert.Equal(2.5f, Player.transform.position.x, 1);
        Assert.Equal(0f, Player.transform.position.z, 1);
    }

    [Fact]
    public void Right_mouse_pulls_the_cube_the_wheel_pushes_and_turns_it_and_letting_go_drops_it()
    {
        Start(1);
        Step("Mouse1 30");
        Assert.Same(Find("Cube1"), Telekinesis.HeldObject);
        // Cube1's z while held is the near distance that the scroll push is measured against.
        float near = Find("Cube1").transform.position.z;

        Step("Mouse1 Scroll=0.2 30");
        Assert.True(Find("Cube1").transform.position.z > near + 3f);

        // With Alpha1 held the wheel turns the cube instead of pushing it: twelve frames of Scroll
        // 0.5 leave its x rotation at 20 degrees.
        Step("Mouse1 Alpha1 Scroll=0.5 12");
        Assert.Equal(20f, Find("Cube1").transform.eulerAngles.x, 0);

        Step("60");
        Assert.Null(Telekinesis.HeldObject);
        // Letting go of Mouse1 drops the cube until it rests at y 0.5.
        Assert.Equal(0.5f, Find("Cube1").transform.position.y, 1);
    }

    [Fact]
    public void Middle_mouse_throws_the_held_cube_for_three_endurance_and_not_below_three()
    {
        Start(1);
        Step("Mouse1 20");
        // 2.5 is below the throw's cost of 3, so Mouse2 is refused and the cube stays held.
        EnduranceManager.Instance.currentEndurance = 2.5f;
        Step("Mouse1 Mouse2 1");
        Assert.NotNull(Telekinesis.HeldObject);

        // With 10, one frame keeps the hold; the throw then leaves 7, releases the cube and sends
        // it forward at more than 5 along z.
        EnduranceManager.Instance.currentEndurance = 10f;
        Step("Mouse1 1");
        Step("Mouse1 Mouse2 1");
        Assert.Null(Telekinesis.HeldObject);
        Assert.Equal(7f, Endurance, 1);
        Assert.True(Body("Cube1").velocity.z > 5f);
        Assert.Contains("sound: throw", output.ToString());
    }

    [Fact]
    public void Left_mouse_fixes_the_held_cube_in_place_drops_it_and_fixes_a_cube_at_rest()
    {
        Start(1);
        Step("Mouse1 30");
        // Mouse0 while holding fixes Cube1: it is released, made kinematic, stays in place through
        // thirty frames and is listed in fixedObjects.
        Step("Mouse1 Mouse0 1");
        Assert.Null(Telekinesis.HeldObject);
        Assert.True(Body("Cube1").isKinematic);
        Vector3 fixedAt = Find("Cube1").transform.position;
        Step("30");
        Assert.Equal(fixedAt, Find("Cube1").transform.position);
        Assert.Contains(Find("Cube1"), ObjectMaterialSwitcher.fixedObjects);

        // Mouse0 with nothing held unfixes Cube1, which empties the list and lets it fall to y
        // 0.5; another Mouse0 fixes it where it rests.
        Step("Mouse0 1");
        Step("60");
        Assert.False(Body("Cube1").isKinematic);
        Assert.Empty(ObjectMaterialSwitcher.fixedObjects);
        Assert.Equal(0.5f, Find("Cube1").transform.position.y, 1);

        Step("Mouse0 1");
        Assert.True(Body("Cube1").isKinematic);
    }

    [Fact]
    public void Endurance_drains_for_holding_and_fixing_regenerates_when_idle_and_the_bar_shows_it()
    {
        Start(1);
        Step("Mouse1 60");
        // Holding for sixty frames costs about 1 of the full 10.
        Assert.InRange(10f - Endurance, 0.9f, 1.05f);

        Step("Mouse1 Mouse0 1");
        // Cube1 is fixed and lifted out of the way, and Cube2 is put where Cube1 was grabbed; the
        // fix alone costs about 2 over sixty frames.
        Find("Cube1").transform.position = new Vector3(-3f, 3f, 2f);
        Find("Cube2").transform.position = new Vector3(-0.5f, 0.5f, 4f);
        float before = Endurance;
        Step("60");
        Assert.InRange(before - Endurance, 1.9f, 2.05f);

        before = Endurance;
        // Holding Cube2 while Cube1 stays fixed costs about 3, the two drains added, and the bar's
        // slider shows the same value.
        Step("Mouse1 60");
        Assert.Same(Find("Cube1"), ObjectMaterialSwitcher.fixedObjects.Single());
        Assert.Same(Find("Cube2"), Telekinesis.HeldObject);
        Assert.InRange(before - Endurance, 2.9f, 3.05f);
        Assert.Equal(Endurance, Object.FindObjectOfType<EnduranceBarUI>().slider.value);

        // After ResetTelekinesisState, sixty frames regain about 1.
        Telekinesis.ResetTelekinesisState();
        before = Endurance;
        Step("60");
        Assert.InRange(Endurance - before, 0.9f, 1.05f);
    }

    [Fact]
    public void At_zero_endurance_everything_drops_and_regeneration_waits_a_second_and_a_half()
    {
        Start(1);
        Step("Mouse1 30");
        Step("Mouse1 Mouse0 1");
        Find("Cube1").transform.position = new Vector3(-3f, 3f, 2f);
        // Endurance is cut to 0.3 after Cube1 is fixed up high and Mouse1 is held again, so the
        // next frames drain it to the floor.
        Step("Mouse1 10");
        EnduranceManager.Instance.currentEndurance = 0.3f;

        // At exactly 0 the hold is dropped, fixedObjects is cleared and Cube1 is no longer
        // kinematic.
        Step("Mouse1 10");
        Assert.Equal(0f, Endurance);
        Assert.Null(Telekinesis.HeldObject);
        Assert.Empty(ObjectMaterialSwitcher.fixedObjects);
        Assert.False(Body("Cube1").isKinematic);

        // Endurance is still 0 after eighty frames and rises only within the next twenty, the wait
        // of a second and a half named in the test.
        Step("80");
        Assert.Equal(0f, Endurance);
        Step("20");
        Assert.True(Endurance > 0f);
    }

    [Fact]
    public void Grab_is_refused_behind_a_wall_underfoot_and_on_the_players_own_children_but_looks_through_a_barrier()
    {
        Start(1);
        // The Wall at (-0.5, 1.5, 2) stands between the player and Cube1, so the grab is refused
        // with "Blocked by: Wall".
        Find("Wall").transform.position = new Vector3(-0.5f, 1.5f, 2f);
        Step("Mouse1 2");
        Assert.Null(Telekinesis.HeldObject);
        Assert.Contains("Blocked by: Wall", output.ToString());

        Find("Wall").transform.position = new Vector3(-3.5f, 1.5f, 22f);
        // The Barrier at the same spot does not stop the grab.
        Find("Barrier").transform.position = new Vector3(-0.5f, 1.5f, 2f);
        Step("2");
        Step("Mouse1 2");
        Assert.Same(Find("Cube1"), Telekinesis.HeldObject);

        Step("2");
        // As a child of the player, Cube1 is refused with a message of its own.
        Find("Cube1").transform.parent = Player.transform;
        Step("Mouse1 2");
        Assert.Null(Telekinesis.HeldObject);
        Assert.Contains("Cannot manipulate player's child object!", output.ToString());
    }

    [Fact]
    public void Grab_is_refused_on_the_cube_the_player_stands_on()
    {
        Start(1);
        GameObject cube = Find("Cube1");
        // Cube1 is stretched to 3 on z, the player stands on it at (0, 1.2, 3), and after looking
        // down and sixty frames of settling that cube is under the crosshair.
        cube.transform.localScale = new Vector3(1f, 1f, 3f);
        Player.transform.position = new Vector3(0f, 1.2f, 3f);
        Step("MouseY=-5 30");
        Step("60");

        Step("Mouse1 2");

        Assert.Null(Telekinesis.HeldObject);
        Assert.Contains("Cannot manipulate object - player is standing on it!", output.ToString());
    }

    [Fact]
    public void Cube_under_the_crosshair_gets_the_normal_outline_and_a_fixed_cube_the_fixed_one()
    {
        Start(1);
        // At the start the crosshair is on Cube1, so it shows Stone plus OutlineNormal; turning
        // away with MouseX 5 leaves only Stone.
        Assert.Equal(new[] { "Stone", "OutlineNormal" }, Materials("Cube1"));

        Step("MouseX=5 10");
        Step("30");
        Assert.Equal(new[] { "Stone" }, Materials("Cube1"));

        // FixObject brings OutlineFixed even when the crosshair is away, and UnfixObject removes
        // it after one frame.
        ObjectMaterialSwitcher.FixObject(Find("Cube1"));
        Step("1");
        Assert.Equal(new[] { "Stone", "OutlineFixed" }, Materials("Cube1"));

        ObjectMaterialSwitcher.UnfixObject(Find("Cube1"));
        Step("1");
        Assert.Equal(new[] { "Stone" }, Materials("Cube1"));
    }

    [Fact]
    public void Held_cube_leaving_the_spawn_plate_behind_the_barrier_is_released()
    {
        Start(1);
        // Cube4 on the spawn plate shows the first spawn object, and the player is placed at (-3,
        // 0, 12) to grab it.
        Find("Cube4").transform.position = new Vector3(-3.5f, 0.5f, 19f);
        Player.transform.position = new Vector3(-3f, 0f, 12f);
        Step("30");
        Assert.True(Find("SpawnPlate").GetComponent<DoubleActivationPlatform>().objectsToSpawn[0].activeSelf);

        Step("Mouse1 10");
        Assert.Same(Find("Cube4"), Telekinesis.HeldObject);
        // Turning with MouseX 1 while holding carries Cube4 away, and the next thirty frames end
        // with it released and the debug line printed.
        Step("Mouse1 MouseX=1 8");
        Step("Mouse1 30");

        Assert.Null(Telekinesis.HeldObject);
        Assert.Contains("[DEBUG] Releasing object: Cube4", output.ToString());
    }
}
