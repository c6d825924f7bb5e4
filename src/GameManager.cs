/*
 * Holds the persistent game-state singleton. It caches the player and the "StartPlatform" object,
 * one frame after Start and after each scene load. Whenever both are known and the player falls
 * below y = -10, it teleports the player to the platform. TeleportPlayerToStart looks both up
 * again, zeroes PlayerMovement velocity and places the player 0.5 above the platform. When
 * needTeleportOnLevelLoad is set, the next scene load teleports once, one frame later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;

    public GameObject player;
    private GameObject startPlatform;

    /// <summary>
    /// A one-shot request, set by other code and cleared as soon as a scene load consumes it.
    /// </summary>
    public bool needTeleportOnLevelLoad = false;

    // Для безопасного тп
    public bool teleporting = false;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Only the surviving instance subscribes. OnDestroy still unsubscribes on duplicates,
            // which is a no-op for a handler that was never added.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        StartCoroutine(FindObjectsWithDelay());
    }

    private IEnumerator FindObjectsWithDelay()
    {
        // Waiting one frame lets objects that are spawned or loaded alongside this one exist
        // before the tag lookups run.
        yield return null;
        player = GameObject.FindGameObjectWithTag("Player");
        startPlatform = GameObject.FindGameObjectWithTag("StartPlatform");
    }

    private void Update()
    {
        // Checked every frame. If either reference is missing, for example before the delayed
        // lookup finishes, no fall check happens.
        if (player != null && startPlatform != null && player.transform.position.y < -10f)
        {
            TeleportPlayerToStart();
        }
    }

    // Без проверки needTeleportOnLevelLoad, просто телепорт
    public void TeleportPlayerToStart()
    {
        // The teleporting flag stops a second call from starting while one is already in progress.
        if (teleporting) return;
        teleporting = true;

        // Fresh lookups instead of the cached fields, so a call made right after a scene change
        // finds that scene's objects.
        player = GameObject.FindGameObjectWithTag("Player");
        startPlatform = GameObject.FindGameObjectWithTag("StartPlatform");

        if (player == null || startPlatform == null)
        {
            Debug.LogWarning("Teleport skipped — player or startPlatform not found.");
            teleporting = false;
            return;
        }

        PlayerMovement playerMovement = player.GetComponent<PlayerMovement>();

        // Обнуляем скорость
        if (playerMovement != null)
        {
            playerMovement.velocity = Vector3.zero;
        }

        // Телепортируем игрока в позицию старта, чтобы он встал ровно на платформу
        Vector3 pos = startPlatform.transform.position;

        // Устанавливаем позицию с учётом высоты капсулы или размера коллайдера
        CharacterController controller = player.GetComponent<CharacterController>();
        if (controller != null)
        {
            // The CharacterController is turned off while the transform is written, so the
            // controller does not overwrite the new position, then turned back on.
            controller.enabled = false;
            player.transform.position = pos + Vector3.up * 0.5f; // чуть выше поверхности
            controller.enabled = true;
        }
        else
        {
            player.transform.position = pos + Vector3.up * 0.5f;
        }

        teleporting = false;
    }

    public void RestartLevelIfObjectFalls()
    {
        // Reloads the active scene by name. This object persists and its sceneLoaded handler runs
        // again.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        StartCoroutine(FindObjectsWithDelay());

        if (needTeleportOnLevelLoad)
        {
            // Делаем телепорт в следующем кадре, чтобы дождаться загрузки объектов
            StartCoroutine(DelayedTeleport());
            // The flag is cleared right away, so only this load teleports; the coroutine runs on
            // the next frame.
            needTeleportOnLevelLoad = false;
        }
    }

    private IEnumerator DelayedTeleport()
    {
        yield return null; // подождать один кадр
        TeleportPlayerToStart();
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}
