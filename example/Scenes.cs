// The host's part: the scenes and prefabs that a Unity editor would hold, built in code. Audio clips,
// materials and effects are blank placeholders with names.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    static readonly int Manipulated = LayerMask.NameToLayer("Manipulated");

    /// <summary>Build order: 0 MainMenu, 1 to 6 Level1..Level6, 7 Fireworks.</summary>
    public static void Register()
    {
        PlayMode.Register("MainMenu", MainMenu);
        for (int i = 1; i <= 6; i++)
        {
            int number = i;
            PlayMode.Register("Level" + i, () => Level(number));
        }
        PlayMode.Register("Fireworks", Fireworks);
    }

    static void MainMenu()
    {
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var menu = new GameObject("MainMenu").AddComponent<MainMenuController>();
        menu.buttonClickSound = Clip("click");
        menu.playButton = UIButton("Play", menu.gameObject);
        menu.levelsButton = UIButton("Levels", menu.gameObject);
        menu.exitButton = UIButton("Exit", menu.gameObject);
        menu.levelsPanel = Child("LevelsPanel", menu.gameObject);
        menu.backButton = UIButton("Back", menu.levelsPanel);
        menu.levelButtons = Enumerable.Range(1, 6).Select(i => UIButton("Level" + i, menu.levelsPanel)).ToArray();
        menu.levelsPanel.SetActive(false);
    }

    // Map (z runs away from the start): start platform at the origin, cubes at z 4..6, pressure
    // plate and door on the right at z 8..12, the paired plates and gate on the left at z 10..14,
    // the barrier wall on the left at z 16 with the spawn plate behind it, the target on the right
    // at z 15, teleport pads on the right at z 20 and 28, the teleport-to-start pad on the left at
    // z 26, the kill zone pit beside the right edge at z 7..13, and the finish at z 33, on the left
    // in odd levels and on the right in even ones, so a player arriving from the last finish does
    // not stand in the next one.
    static void Level(int number)
    {
        Solid("Floor", new Vector3(0f, -0.5f, 15f), new Vector3(12f, 1f, 40f));
        GameObject start = Solid("StartPlatform", Vector3.zero, new Vector3(3f, 0.5f, 3f));
        start.tag = "StartPlatform";
        start.GetComponent<BoxCollider>().center = new Vector3(0f, -0.25f, 0f);

        var boot = new GameObject("Bootstrapper").AddComponent<Bootstrapper>();
        boot.gameManagerPrefab = PlayMode.Prefab(() => new GameObject("GameManager", typeof(GameManager), typeof(EnduranceManager)));
        boot.pauseMenuPrefab = PlayMode.Prefab(PauseMenu);
        boot.playerPrefab = PlayMode.Prefab(Player);
        boot.playerUI = PlayMode.Prefab(InterfaceUI);

        Cube("Cube1", new Vector3(-0.5f, 0.5f, 4f));
        Cube("Cube2", new Vector3(2.5f, 0.5f, 5f));
        Cube("Cube3", new Vector3(-3f, 0.5f, 6f));
        Cube("Cube4", new Vector3(-5.2f, 0.5f, 19f));

        var plate = Plate("Plate", new Vector3(3f, 0.1f, 8f)).AddComponent<ActivationPlatform>();
        plate.linkedObject = Solid("Door", new Vector3(3f, 1.5f, 12f), new Vector3(3f, 3f, 0.5f));
        plate.activationSound = Clip("plate");

        GameObject gate = Solid("Gate", new Vector3(-2.75f, 1.5f, 14f), new Vector3(3f, 3f, 0.5f));
        var plateA = Plate("PlateA", new Vector3(-4f, 0.1f, 10f)).AddComponent<NewActivationPlatform>();
        var plateB = Plate("PlateB", new Vector3(-1.5f, 0.1f, 10f)).AddComponent<NewActivationPlatform>();
        foreach (var (self, other) in new[] { (plateA, plateB), (plateB, plateA) })
        {
            self.linkedObject = gate;
            self.activationSound = Clip("plate");
            SetSerialized(self, "pairedPlatform", other);
        }

        Solid("Barrier", new Vector3(-3.5f, 1.5f, 16f), new Vector3(5f, 3f, 0.2f)).layer = LayerMask.NameToLayer("PlayerBarrier");
        var spawn = Plate("SpawnPlate", new Vector3(-3.5f, 0.1f, 19f)).AddComponent<DoubleActivationPlatform>();
        spawn.objectsToSpawn = new List<GameObject> { Solid("Bridge", new Vector3(-3.5f, 0.25f, 24f), new Vector3(2f, 0.5f, 2f)) };
        spawn.objectsToDespawn = new List<GameObject> { Solid("Wall", new Vector3(-3.5f, 1.5f, 22f), new Vector3(5f, 3f, 0.5f)) };
        spawn.activationSound = Clip("plate");

        var target = Trigger("Target", new Vector3(4.5f, 0.5f, 15f), new Vector3(1.5f, 1f, 1.5f)).AddComponent<TelekinesisTarget>();
        target.hitSound = Clip("hit");
        target.vfxPrefab = Effect("TargetVFX");

        var padA = Plate("PadA", new Vector3(3f, 0.1f, 20f)).AddComponent<TeleportPlatform>();
        var padB = Plate("PadB", new Vector3(3f, 0.1f, 28f)).AddComponent<TeleportPlatform>();
        foreach (var (self, other) in new[] { (padA, padB), (padB, padA) })
        {
            self.linkedPlatform = other;
            self.teleportSound = Clip("teleport");
            self.teleportEffect = self.gameObject.AddComponent<ParticleSystem>();
        }
        var toStart = Plate("StartPad", new Vector3(-3f, 0.1f, 26f)).AddComponent<TeleportToStart>();
        toStart.teleportSound = Clip("teleport");

        Trigger("KillZone", new Vector3(8f, -2f, 10f), new Vector3(4f, 2f, 6f)).AddComponent<KillZone>();

        GameObject finish = Trigger("Finish", new Vector3(number % 2 == 1 ? -3f : 3f, 0.1f, 33f), new Vector3(4f, 0.2f, 3f));
        if (number == 6)
            finish.AddComponent<LastFinishPlatform>();
        else
            finish.AddComponent<FinishPlatform>();
    }

    static void Fireworks()
    {
        var fireworks = new GameObject("Fireworks").AddComponent<FireworksSceneController>();
        fireworks.fireworksSound = Clip("fireworks");
        fireworks.vfxPrefab = Effect("FireworkVFX");
        fireworks.spawnPoints = new[] { -6f, 0f, 6f }.Select(x =>
        {
            var point = new GameObject("SpawnPoint");
            point.transform.position = new Vector3(x, 10f, 20f);
            return point.transform;
        }).ToArray();
    }

    static GameObject PauseMenu()
    {
        var pause = new GameObject("PauseMenu").AddComponent<PauseMenuManager>();
        GameObject panel = Child("PausePanel", pause.gameObject);
        panel.SetActive(false);
        SetSerialized(pause, "pauseMenuPanel", panel);
        return pause.gameObject;
    }

    // On layer 2, Ignore Raycast, so the player's own collider is not in the crosshair's ray.
    static GameObject Player()
    {
        var player = new GameObject("Player") { tag = "Player", layer = 2 };
        player.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
        GameObject model = Child("Model", player);
        model.AddComponent<Animator>();

        var movement = player.AddComponent<PlayerMovement>();
        movement.modelTransform = model.transform;
        movement.walkAudio = Source(player, "footsteps_walk");
        movement.runAudio = Source(player, "footsteps_run");

        var telekinesis = player.AddComponent<TelekinesisController>();
        telekinesis.manipulableLayer = 1 << Manipulated;
        telekinesis.loopAudioSource = Source(player, "telekinesis_loop");
        telekinesis.throwAudioSource = Source(player, null);
        telekinesis.throwClip = Clip("throw");
        player.AddComponent<PlayerPersistence>();
        player.AddComponent<PlayerTeleportOnLoad>();

        GameObject cam = Child("Camera", player);
        cam.tag = "MainCamera";
        cam.transform.localPosition = new Vector3(-0.5f, 1.5f, -3f);
        cam.transform.rotation = Quaternion.Euler(10f, 0f, 0f);
        cam.AddComponent<Camera>();
        cam.AddComponent<CameraManager>();
        cam.AddComponent<ThirdPersonCamera>().target = player.transform;
        var switcher = cam.AddComponent<ObjectMaterialSwitcher>();
        switcher.manipulableLayer = 1 << Manipulated;
        switcher.outlineMaterialNormal = new Material { name = "OutlineNormal" };
        switcher.outlineMaterialFixed = new Material { name = "OutlineFixed" };
        return player;
    }

    static GameObject InterfaceUI()
    {
        var ui = new GameObject("InterfaceUI", typeof(PersistentAimCanvas));
        Child("Crosshair", ui).AddComponent<Image>();
        GameObject bar = Child("EnduranceBar", ui);
        bar.AddComponent<EnduranceBarUI>().slider = bar.AddComponent<Slider>();
        var controls = new GameObject("ControlsImage", typeof(RectTransform), typeof(Image), typeof(ControlsImageScaler));
        controls.transform.parent = ui.transform;
        return ui;
    }

    static void Cube(string name, Vector3 position)
    {
        GameObject cube = Solid(name, position, Vector3.one);
        cube.tag = "Item1";
        cube.layer = Manipulated;
        cube.AddComponent<Rigidbody>();
        cube.AddComponent<Renderer>().materials = new[] { new Material { name = "Stone" } };
        SetSerialized(cube.AddComponent<TelekineticImpactSound>(), "impactClip", Clip("impact"));
    }

    static GameObject Solid(string name, Vector3 position, Vector3 size)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    static GameObject Trigger(string name, Vector3 position, Vector3 size)
    {
        GameObject go = Solid(name, position, size);
        go.GetComponent<BoxCollider>().isTrigger = true;
        return go;
    }

    // A flat trigger pad on the floor, with the AudioSource its script plays through.
    static GameObject Plate(string name, Vector3 position)
    {
        GameObject go = Trigger(name, position, new Vector3(2f, 0.2f, 2f));
        Source(go, null);
        return go;
    }

    static GameObject Effect(string name) => PlayMode.Prefab(() => new GameObject(name, typeof(ParticleSystem)));

    static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    static Button UIButton(string name, GameObject parent)
    {
        GameObject go = Child(name, parent);
        Child("Text", go).AddComponent<Text>().text = name;
        return go.AddComponent<Button>();
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };

    static AudioSource Source(GameObject go, string clip)
    {
        var source = go.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.clip = clip == null ? null : Clip(clip);
        return source;
    }

    // What the editor's inspector sets on a private [SerializeField] field.
    static void SetSerialized(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
