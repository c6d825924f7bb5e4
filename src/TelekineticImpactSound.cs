/*
 * Plays a 3D impact sound at the first contact point whenever a collision's relative speed reaches
 * minImpactVelocity. The sound uses a temporary object that is destroyed after soundLifetime
 * seconds.
 */
using UnityEngine;

public class TelekineticImpactSound : MonoBehaviour
{
    [SerializeField] private AudioClip impactClip;
    [SerializeField] private float minImpactVelocity = 1.5f;
    [SerializeField] private float soundLifetime = 2f;

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.relativeVelocity.magnitude < minImpactVelocity || impactClip == null)
            return;

        // A separate object puts the sound at the contact point and has its own timer; a clip
        // longer than soundLifetime is cut off.
        GameObject soundGO = new GameObject("ImpactSound");
        soundGO.transform.position = collision.contacts[0].point;

        AudioSource source = soundGO.AddComponent<AudioSource>();
        source.clip = impactClip;
        // Fully 3D sound that fades with distance between 1 and 20 units.
        source.spatialBlend = 1f;
        source.playOnAwake = false;
        source.minDistance = 1f;
        source.maxDistance = 20f;
        source.Play();

        Destroy(soundGO, soundLifetime);
    }
}
