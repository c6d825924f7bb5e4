/*
 * When the player enters this trigger, it drops any held object and clears the shared fixed-object
 * list. It then unlocks progress for the current level and loads the next build index if one
 * exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FinishPlatform : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Отпускаем всё, что игрок держал
            TelekinesisController controller = other.GetComponent<TelekinesisController>();
            if (controller != null)
            {
                controller.ForceReleaseHeldObject();
            }
            ObjectMaterialSwitcher.fixedObjects.Clear();

            // Переход на следующий уровень
            int currentIndex = SceneManager.GetActiveScene().buildIndex;
            // The next level is the build index plus one; with 3 scenes in the build and current
            // index 2, nextIndex is 3, which fails the check below, so the code only logs.
            int nextIndex = currentIndex + 1;
            // This runs before the bounds check, so it is also called on the last level.
            ProgressManager.UnlockNextLevel(currentIndex);

            if (nextIndex < SceneManager.sceneCountInBuildSettings)
            {
                // Перед переходом:
                if (controller != null)
                {
                    controller.ResetTelekinesisState();
                }

                GameManager.Instance.needTeleportOnLevelLoad = true;
                SceneManager.LoadScene(nextIndex);
            }
            else
            {
                Debug.Log("Последний уровень достигнут!");
            }
        }
    }
}
