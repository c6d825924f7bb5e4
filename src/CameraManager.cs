/*
 * Keeps one persistent instance that caches Camera.main and refreshes that reference after every
 * scene load, so other scripts can read MainCamera without searching for it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraManager : MonoBehaviour
{
    public static CameraManager Instance { get; private set; }
    public Camera MainCamera { get; private set; }

    private void Awake()
    {
        // A later duplicate destroys itself, so only the first instance survives scene changes and
        // subscribes to sceneLoaded.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            UpdateCameraReference();

            // Подписка на событие загрузки сцен
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        UpdateCameraReference();
    }

    private void UpdateCameraReference()
    {
        MainCamera = Camera.main;
    }
}
