using UnityEngine;

/// <summary>
/// The aim canvas, kept across scene loads; later copies destroy themselves.
/// </summary>
public class PersistentAimCanvas : MonoBehaviour
{
    public static PersistentAimCanvas Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
