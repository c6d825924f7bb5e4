/*
 * If the "TeleportAfterLoad" preference key exists, moves this object to (0, 1.5, 0) once in
 * Start, then deletes the key so it fires only once.
 */
using UnityEngine;

public class PlayerTeleportOnLoad : MonoBehaviour
{
    private void Start()
    {
        if (PlayerPrefs.HasKey("TeleportAfterLoad"))
        {
            transform.position = new Vector3(0f, 1.5f, 0f);
            PlayerPrefs.DeleteKey("TeleportAfterLoad");
        }
    }
}
