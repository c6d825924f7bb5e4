/*
 * Drives the main menu, the level buttons, pause, the fireworks ending and the scaling of the
 * controls image by clicking named buttons and pressing keys through Step lines. The tests then
 * assert on the active scene, PlayerPrefs, button state, the cursor and the singletons. Progress
 * lives in the UnlockedLevel key: a test either lets a finish write it or sets it first, and the
 * menu reads it both when the Levels panel opens and when Play picks a level. LevelButton and the
 * counting helper find objects by name.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void Main_menu_opens_the_levels_panel_with_only_level1_open_on_a_new_game_and_loads_the_chosen_or_last_unlocked_level()
    {
        Start(0);
        Step("click Levels");
        // On a new game only Level1 is open, with interactable set, alpha 1 and black text; Level2
        // to Level6 are not interactable, at alpha 0.7 with red text.
        for (int i = 1; i <= 6; i++)
        {
            Button button = LevelButton(i);
            bool open = i == 1;
            Assert.Equal(open, button.interactable);
            Assert.Equal(open ? 1f : 0.7f, button.GetComponent<CanvasGroup>().alpha);
            Assert.Equal(open ? Color.black : Color.red, button.GetComponentInChildren<Text>().color);
        }
        Step("click Back");
        // FindObjectsOfType skips inactive objects, so a hidden panel and a destroyed panel both
        // give null here.
        Assert.Null(Find("LevelsPanel"));
        Step("click Levels");
        Step("click Level1");
        Assert.Equal("Level1", Scene);

        // Each Start(0) re-enters the menu: Play on a new game loads Level1, and Exit sets
        // PlayMode.quitRequested.
        Start(0);
        Step("click Play");
        Assert.Equal("Level1", Scene);

        Start(0);
        Step("click Exit");
        Assert.True(PlayMode.quitRequested);
    }

    [Fact]
    public void Finishing_level5_unlocks_level6_for_a_restarted_game_until_progress_is_reset()
    {
        Start(5);
        // Finishing level five stores 6, so the restarted menu opens button 6 and Play goes
        // straight to Level6.
        Finish();
        Assert.Equal(6, PlayerPrefs.GetInt("UnlockedLevel"));

        Start(0);
        Step("click Levels");
        Assert.True(LevelButton(6).interactable);
        Step("click Play");
        Assert.Equal("Level6", Scene);

        // ResetProgress deletes the key rather than writing a low value.
        ProgressManager.ResetProgress();
        Assert.False(PlayerPrefs.HasKey("UnlockedLevel"));
    }

    [Fact]
    public void Last_finish_plays_the_fireworks_then_returns_to_the_menu_without_the_persistent_parts_and_a_new_game_spawns_them()
    {
        Start(6);
        Finish();
        Assert.Equal("Fireworks", Scene);

        // After 590 frames the fireworks have sounded and three FireworkVFX clones exist, but the
        // scene is unchanged; 20 more frames reach MainMenu with the clones gone.
        PlayMode.Frame(590);
        Assert.Contains("sound: fireworks at", output.ToString());
        Assert.Equal(3, Effects());
        Assert.Equal("Fireworks", Scene);

        PlayMode.Frame(20);
        Assert.Equal("MainMenu", Scene);
        Assert.Equal(0, Effects());
        // The menu must come back with no GameManager, player, aim canvas or camera manager, and
        // with the cursor free and visible; Play then has to create exactly one player and the
        // managers again.
        Assert.True(GameManager.Instance == null);
        Assert.Null(Player);
        Assert.True(PersistentAimCanvas.Instance == null);
        Assert.True(CameraManager.Instance == null);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);

        Step("click Play");
        Step("5");
        Assert.Equal(1, CountTagged("Player"));
        Assert.NotNull(GameManager.Instance);
        Assert.NotNull(EnduranceManager.Instance);
        Assert.NotNull(PersistentAimCanvas.Instance);
        Vector3 before = Player.transform.position;
        Step("W 30");
        Assert.True(Player.transform.position.z > before.z + 1f);
    }

    [Fact]
    public void Controls_image_scales_by_width_up_to_16_by_9_and_by_height_on_wider_screens()
    {
        Start(1);
        var rect = (RectTransform)Find("ControlsImage").transform;
        rect.sizeDelta = new Vector2(-960f, -270f);

        Step("1");
        AssertScale(rect, 960f / 1920f);
        Step("screen 2560 1080");
        AssertScale(rect, 810f / 1080f);
        Step("screen 1280 1024");
        AssertScale(rect, 320f / 1920f);
    }

    [Fact]
    public void Saved_teleport_after_load_puts_the_spawned_player_at_1_5_up_once()
    {
        // The key is saved before entering, and only two frames run, so the player is checked
        // right after it spawns: it must be at (0, 1.5, 0) and the key must be deleted, so the
        // teleport applies once.
        PlayerPrefs.SetInt("TeleportAfterLoad", 1);
        PlayMode.Enter(1);
        PlayMode.Frame(2);

        Vector3 p = Player.transform.position;
        Assert.Equal(0f, p.x, 3);
        Assert.Equal(1.5f, p.y, 1);
        Assert.Equal(0f, p.z, 3);
        Assert.False(PlayerPrefs.HasKey("TeleportAfterLoad"));
    }

    [Fact]
    public void Escape_pauses_time_and_frees_the_cursor_and_escape_again_resumes()
    {
        Start(1);
        // One frame of Escape pauses the game; with timeScale 0, thirty frames of W leave the
        // player exactly where it was.
        Step("Escape 1");
        Assert.NotNull(Find("PausePanel"));
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Vector3 before = Player.transform.position;
        Step("W 30");
        Assert.Equal(before, Player.transform.position);

        Step("Escape 1");
        Assert.Null(Find("PausePanel"));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        Step("W 30");
        Assert.True(Player.transform.position.z > before.z + 1f);
    }

    [Fact]
    public void A_locked_level_button_has_no_listener_while_level1_stays_open_below_1()
    {
        // 0 is below the first level, and button 1 must still be open.
        PlayerPrefs.SetInt("UnlockedLevel", 0);
        Start(0);
        Step("click Levels");
        Assert.True(LevelButton(1).interactable);
        for (int i = 2; i <= 6; i++)
        {
            Assert.False(LevelButton(i).interactable);
            // Invoking onClick directly bypasses interactable, so staying in MainMenu after a
            // frame shows that locked buttons got no load listener.
            LevelButton(i).onClick.Invoke();
            PlayMode.Frame();
            Assert.Equal("MainMenu", Scene);
        }
    }

    static Button LevelButton(int level) => Find("Level" + level).GetComponent<Button>();

    /// <summary>
    /// Counts firework clones by name over all transforms.
    /// </summary>
    static int Effects() => Object.FindObjectsOfType<Transform>().Count(t => t.name == "FireworkVFX(Clone)");

    /// <summary>
    /// x and y must match the factor to three decimals, and z must stay exactly 1.
    /// </summary>
    static void AssertScale(RectTransform rect, float factor)
    {
        Assert.Equal(factor, rect.localScale.x, 3);
        Assert.Equal(factor, rect.localScale.y, 3);
        Assert.Equal(1f, rect.localScale.z);
    }
}
