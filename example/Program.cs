// The host: starts play at the main menu and reads the keyboard and mouse from standard input, one
// step a line, printing after each step one line of what the screen would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    static readonly Dictionary<string, string> axisNames = new Dictionary<string, string>
    {
        ["MouseX"] = "Mouse X", ["MouseY"] = "Mouse Y", ["Scroll"] = "Mouse ScrollWheel"
    };

    public static void Main()
    {
        Scenes.Register();
        PlayMode.Enter(0);
        PlayMode.Frame();
        Console.WriteLine(Status());
        string line;
        while (!PlayMode.quitRequested && (line = Console.ReadLine()) != null)
        {
            Step(line);
            Console.WriteLine(Status());
        }
    }

    /// <summary>
    /// One step: keys and buttons held together for a number of frames (<c>W LeftShift 30</c>),
    /// mouse axes for each of those frames (<c>MouseX=2</c>), <c>click NAME</c> for a UI button, or
    /// <c>screen WIDTH HEIGHT</c>.
    /// </summary>
    public static void Step(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var keys = new List<KeyCode>();
        var axes = new Dictionary<string, float>();
        int frames = 1;
        if (words.Length == 3 && words[0] == "screen")
        {
            Screen.width = int.Parse(words[1]);
            Screen.height = int.Parse(words[2]);
            words = new string[0];
        }
        if (words.Length == 2 && words[0] == "click")
        {
            Button button = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == words[1]);
            if (button != null && button.interactable)
                button.onClick.Invoke();
            else
                Console.WriteLine("no button to click: " + words[1]);
            words = new string[0];
        }
        foreach (string word in words)
        {
            string[] pair = word.Split('=');
            if (pair.Length == 2 && axisNames.ContainsKey(pair[0]))
                axes[axisNames[pair[0]]] = float.Parse(pair[1], CultureInfo.InvariantCulture);
            else if (int.TryParse(word, out int n))
                frames = n;
            else if (Enum.TryParse(word, out KeyCode key))
                keys.Add(key);
            else
                Console.WriteLine("unknown input: " + word);
        }
        Input.Set(keys, axes);
        PlayMode.Frame(frames);
    }

    public static string Status()
    {
        var parts = new List<string> { SceneManager.GetActiveScene().name };
        GameObject player = GameObject.FindWithTag("Player");
        Camera cam = Camera.main;
        if (player != null)
            parts.Add("player " + player.transform.position);
        if (cam != null && player != null)
        {
            Vector3 angles = cam.transform.eulerAngles;
            parts.Add($"camera yaw {Signed(angles.y):F0} pitch {Signed(angles.x):F0}");
            Ray aim = cam.ScreenPointToRay(new Vector2(Screen.width / 2, Screen.height / 2));
            Renderer look = Physics.Raycast(aim, out RaycastHit hit, 20f) ? hit.collider.GetComponent<Renderer>() : null;
            string materials = look != null ? " [" + string.Join("+", look.materials.Select(m => m.name)) + "]" : "";
            parts.Add("aim " + (hit.collider != null ? hit.collider.name + materials : "-"));
        }
        if (EnduranceManager.Instance != null)
            parts.Add($"endurance {EnduranceManager.Instance.currentEndurance:F1}");
        TelekinesisController telekinesis = player != null ? player.GetComponent<TelekinesisController>() : null;
        if (telekinesis != null)
        {
            parts.Add("held " + (telekinesis.HeldObject != null ? telekinesis.HeldObject.name : "-"));
            parts.Add("fixed " + (ObjectMaterialSwitcher.fixedObjects.Count > 0 ? string.Join(",", ObjectMaterialSwitcher.fixedObjects.Select(o => o.name)) : "-"));
        }
        if (Time.timeScale == 0f)
            parts.Add("PAUSED");
        parts.Add("cursor " + (Cursor.lockState == CursorLockMode.Locked ? "locked" : "free"));
        Button[] buttons = UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.interactable).ToArray();
        if (buttons.Length > 0)
            parts.Add("buttons " + string.Join(" ", buttons.Select(b => b.name)));
        return string.Join(" | ", parts);
    }

    static float Signed(float angle) => angle > 180f ? angle - 360f : angle;
}
