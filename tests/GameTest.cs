using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the example's scenes with a PlayerPrefs file of the test's own and records what the game
/// prints (log lines and sounds).
/// </summary>
public abstract class GameTest : IDisposable
{
    readonly TextWriter console = Console.Out;
    protected readonly StringWriter output = new StringWriter();

    protected GameTest()
    {
        PlayerPrefs.Path = Path.Combine(Path.GetTempPath(), $"puzzle-test-{Guid.NewGuid():N}.txt");
        Console.SetOut(output);
        Scenes.Register();
    }

    public void Dispose()
    {
        Console.SetOut(console);
        File.Delete(PlayerPrefs.Path);
    }

    /// <summary>Enters play at a build index and runs until the Bootstrapper's spawns have found each other.</summary>
    protected static void Start(int buildIndex)
    {
        PlayMode.Enter(buildIndex);
        PlayMode.Frame(5);
    }

    /// <summary>One line of the example's input, such as "W LeftShift 30" or "click Play".</summary>
    protected static void Step(string line) => Program.Step(line);

    /// <summary>Stands the player on the level's finish and runs frames until the next scene has loaded.</summary>
    protected static void Finish()
    {
        string level = Scene;
        Player.transform.position = Find("Finish").transform.position;
        PlayMode.Frame(3);
        Assert.NotEqual(level, Scene);
    }

    protected static GameObject Find(string name) =>
        UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);

    protected static int CountTagged(string tag) =>
        UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.CompareTag(tag));

    /// <summary>How many times the game printed this text, such as "sound: hit".</summary>
    protected int Count(string text) => output.ToString().Split(text).Length - 1;

    protected static GameObject Player => GameObject.FindWithTag("Player");

    protected static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
}
