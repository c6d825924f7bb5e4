/*
 * Acts as a finish trigger: when the player enters, it clears telekinesis state, destroys the aim
 * canvas, unlocks the cursor and loads the next scene in build order, or scene 0 after the last
 * one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LastFinishPlatform : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Example: with three scenes in the build and index 2 active, the next index is 3,
            // which is not below 3, so scene 0 loads.
            int nextSceneIndex = SceneManager.GetActiveScene().buildIndex + 1;

            if (nextSceneIndex < SceneManager.sceneCountInBuildSettings)
            {
                // Cleanup runs before LoadScene so the player's telekinesis reset still reaches
                // the current objects.
                CleanupSingletons(); // сначала чистим всё
                SceneManager.LoadScene(nextSceneIndex);
            }
            else
            {
                Debug.Log("Это последний уровень в билде!");
                CleanupSingletons();
                SceneManager.LoadScene(0);
            }
        }
    }

    private void CleanupSingletons()
    {
        // Сброс состояния телекинеза игрока
        GameObject player = GameManager.Instance?.player;
        player?.GetComponent<TelekinesisController>()?.ResetTelekinesisState();

        // Only the aim canvas is destroyed; the GameManager and the player persist into the next
        // scene.
        if (PersistentAimCanvas.Instance != null)
            Destroy(PersistentAimCanvas.Instance.gameObject);

        // Принудительно разблокируем курсор, чтобы не было проблем в меню
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
