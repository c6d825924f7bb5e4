/*
 * Checks that starting at scene 1 leaves one each of the persistent managers, aim canvas and
 * Player-tagged object, and that loading scene 2 keeps those counts with one Bootstrapper.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void Bootstrapper_spawns_each_persistent_part_once_and_a_later_level_keeps_them()
    {
        Start(1);
        AssertOneOfEach();

        // LoadScene defaults to single mode, replacing the current scene, so objects found
        // afterwards survived the switch.
        SceneManager.LoadScene(2);
        PlayMode.Frame(5);

        Assert.Equal("Level2", Scene);
        AssertOneOfEach();
        Assert.Single(Object.FindObjectsOfType<Bootstrapper>());
    }

    static void AssertOneOfEach()
    {
        Assert.Single(Object.FindObjectsOfType<GameManager>());
        Assert.Single(Object.FindObjectsOfType<PauseMenuManager>());
        Assert.Single(Object.FindObjectsOfType<PersistentAimCanvas>());
        Assert.Equal(1, CountTagged("Player"));
    }
}
