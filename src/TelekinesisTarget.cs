/*
 * A target that reacts when an object on the "Manipulated" layer enters its trigger. It plays a
 * hit sound and spawns a timed effect, then ignores hits until vfxDuration seconds have passed.
 */
using UnityEngine;

public class TelekinesisTarget : MonoBehaviour
{
    public AudioClip hitSound;
    public GameObject vfxPrefab;
    public float vfxDuration = 2f;

    private bool isActive = true;
    private AudioSource audioSource;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        // Adds an AudioSource when none exists, so that PlayOneShot always has a source.
        if (audioSource == null) audioSource = gameObject.AddComponent<AudioSource>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (!isActive) return;

        if (other.gameObject.layer == LayerMask.NameToLayer("Manipulated"))
        {
            TriggerEffects();
        }
    }

    private void TriggerEffects()
    {
        // Cleared first so that further enters during the cooldown are ignored.
        isActive = false;

        if (hitSound != null)
        {
            audioSource.PlayOneShot(hitSound);
        }

        if (vfxPrefab != null)
        {
            Quaternion vfxRotation = Quaternion.Euler(-90f, 0f, 0f);
            GameObject vfx = Instantiate(vfxPrefab, transform.position, vfxRotation);
            Destroy(vfx, vfxDuration);
        }

        // Reactivate is called by its name as a string, so renaming that method stops the target
        // from ever reacting again.
        Invoke("Reactivate", vfxDuration);
    }

    private void Reactivate()
    {
        isActive = true;
    }
}
