/*
 * Keeps one player object alive across scene loads. The first instance survives loads and listens
 * for them, and later copies destroy themselves. Loading build index 0 removes the survivor. On
 * other levels, when GameManager asks for it, it triggers the teleport to start one frame after
 * the load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class PlayerPersistence : MonoBehaviour
{
    public static PlayerPersistence Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        else
        {
            // A copy that arrives with a newly loaded scene is removed, so only the first instance
            // survives.
            Destroy(gameObject);
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.buildIndex == 0)
        {
            Destroy(gameObject);
        }
        else if (GameManager.Instance != null && GameManager.Instance.needTeleportOnLevelLoad)
        {
            StartCoroutine(TeleportAfterFrame());
        }
    }

    private IEnumerator TeleportAfterFrame()
    {
        // Waits one frame after the load so that objects in the new scene have run Start before
        // the teleport.
        yield return null;
        GameManager.Instance.TeleportPlayerToStart();
    }

    private void OnDestroy()
    {
        // Only the registered instance clears the static and unsubscribes; removed copies never
        // subscribed.
        if (Instance == this)
        {
            Instance = null;
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }
}
