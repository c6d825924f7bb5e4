using UnityEngine;
using System.Collections;

/// <summary>
/// A persistent bootstrapper: the static flag means only the first copy in a game creates the
/// managers, pause menu, player and aim UI; once the fireworks have destroyed the GameManager, the
/// next copy creates them again.
/// </summary>
public class Bootstrapper : MonoBehaviour
{
    private static bool initialized;

    [Header("Prefabs")]
    public GameObject gameManagerPrefab;
    public GameObject pauseMenuPrefab;
    public GameObject playerPrefab;
    public GameObject playerUI;

    private void Awake()
    {
        if (initialized && GameManager.Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        initialized = true;
        DontDestroyOnLoad(gameObject);

        StartCoroutine(InitializeManagers());
    }

    private IEnumerator InitializeManagers()
    {
        // Waits one frame so singletons already placed in the scene can run Awake and set their
        // Instance first.
        yield return null;

        if (GameManager.Instance == null)
        {
            GameObject go = Instantiate(gameManagerPrefab);
            go.name = "GameManager";
            DontDestroyOnLoad(go);
        }

        if (PauseMenuManager.Instance == null)
        {
            GameObject go = Instantiate(pauseMenuPrefab);
            go.name = "PauseMenuManager";
            DontDestroyOnLoad(go);
        }

        // The player is found by tag, so a player already in the scene stops a second one from
        // being spawned.
        if (GameObject.FindWithTag("Player") == null)
        {
            GameObject go = Instantiate(playerPrefab);
            go.name = "Player";
            DontDestroyOnLoad(go);
        }

        if (PersistentAimCanvas.Instance == null)
        {
            GameObject go = Instantiate(playerUI);
            go.name = "InterfaceUI";
            DontDestroyOnLoad(go);
        }
    }
}
