/*
 * Acts as a trigger volume that resets the level. For the player it clears telekinesis state,
 * teleports to the start platform and reloads the active scene. For any other collider it clears
 * telekinesis state and reloads the scene.
 */
using UnityEngine;

public class KillZone : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            Debug.Log("Player entered KillZone!");
            if (GameManager.Instance != null && GameManager.Instance.player != null)
            {
                // The teleport happens just before the reload, so the player is already at the
                // start position when the scene comes back.
                GameManager.Instance?.player?.GetComponent<TelekinesisController>()?.ResetTelekinesisState();
                // Телепорт игрока в начало уровня
                GameManager.Instance.TeleportPlayerToStart();

                // Перезапуск уровня
                GameManager.Instance.RestartLevelIfObjectFalls();
            }
            else
            {
                Debug.LogError("Player or GameManager is missing during teleportation.");
            }
        }
        else
        {
            // Any non-player collider, such as a dropped item, also reloads the whole level.
            if (GameManager.Instance != null)
            {
                GameManager.Instance?.player?.GetComponent<TelekinesisController>()?.ResetTelekinesisState();
                GameManager.Instance.RestartLevelIfObjectFalls();
            }
            else
            {
                Debug.LogError("GameManager is missing while trying to restart level.");
            }
        }
    }
}
