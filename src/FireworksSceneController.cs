/*
 * Runs the fireworks scene. On Start it plays the sound once, spawns one timed effect at each
 * spawn point and schedules a return to the main menu after delayBeforeReturn seconds. Before
 * loading the menu it resets the player's telekinesis, destroys four persistent singletons and
 * unlocks the cursor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FireworksSceneController : MonoBehaviour
{
    [Header("Fireworks Settings")]
    public AudioClip fireworksSound;
    public GameObject vfxPrefab;
    public Transform[] spawnPoints;
    public float vfxDuration = 10f;

    [Header("Scene Settings")]
    public string mainMenuScene = "MainMenu";
    public float delayBeforeReturn = 10f;

    private AudioSource audioSource;

    void Start()
    {
        // The AudioSource is added at runtime, so the scene object does not need one.
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;

        TriggerFireworks();
        // The return timer does not depend on vfxDuration; both default to 10 seconds.
        Invoke(nameof(ReturnToMainMenu), delayBeforeReturn);
    }

    void TriggerFireworks()
    {
        if (fireworksSound != null)
        {
            audioSource.PlayOneShot(fireworksSound);
        }

        if (vfxPrefab != null && spawnPoints != null && spawnPoints.Length > 0)
        {
            // Only each spawn point's position is used; every effect gets the same fixed -90
            // degree rotation about X.
            Quaternion rotation = Quaternion.Euler(-90, 0, 0);
            foreach (Transform spawnPoint in spawnPoints)
            {
                GameObject fx = Instantiate(vfxPrefab, spawnPoint.position, rotation);
                Destroy(fx, vfxDuration);
            }
        }
    }

    void ReturnToMainMenu()
    {
        // Сброс состояния телекинеза игрока
        GameObject player = GameManager.Instance?.player;
        // Runs before the GameManager is destroyed, because the player reference is read through
        // it.
        player?.GetComponent<TelekinesisController>()?.ResetTelekinesisState();

        // Очистка состояния персистентных компонентов
        if (GameManager.Instance != null)
            Destroy(GameManager.Instance.gameObject);
        if (PlayerPersistence.Instance != null)
            Destroy(PlayerPersistence.Instance.gameObject);
        if (PersistentAimCanvas.Instance != null)
            Destroy(PersistentAimCanvas.Instance.gameObject);
        if (CameraManager.Instance != null)
            Destroy(CameraManager.Instance.gameObject);

        // Разблокируем курсор
        Cursor.lockState = CursorLockMode.None;
        // The menu gets a free, visible cursor even if gameplay had it locked.
        Cursor.visible = true;

        // Only four singletons are destroyed here; with the GameManager gone, the next level's
        // Bootstrapper spawns the game's parts again.
        SceneManager.LoadScene(mainMenuScene);
    }
}
