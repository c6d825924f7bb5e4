/*
 * A trigger that sends a Player-tagged collider back to the object tagged "StartPlatform", which
 * is found once in Start. It follows the paired pad's sequence, but it only zeroes movement
 * velocity instead of switching the movement script off, and it plays both rounds of effects on
 * itself.
 */
using UnityEngine;
using System.Collections;

public class TeleportToStart : MonoBehaviour
{
    [Header("Teleport Settings")]
    public float teleportDelay = 0.5f;
    public Vector3 teleportOffset = new Vector3(0, 0.5f, 0);
    
    [Header("Visual Effects")]
    public ParticleSystem teleportEffect;
    public AudioClip teleportSound;
    
    private bool isTeleporting = false;
    private GameObject currentPlayer;
    private Transform startPlatform;
    /// <summary>
    /// Set on this trigger after each teleport. No OnTriggerExit clears it early, so it lapses only
    /// after half a second.
    /// </summary>
    private bool recentlyTeleportedHere = false;

    void Start()
    {
        // Only the first object with the tag is used; if none exists, the trigger never fires.
        GameObject platform = GameObject.FindGameObjectWithTag("StartPlatform");
        if (platform != null)
        {
            startPlatform = platform.transform;
        }
        else
        {
            Debug.LogError("Стартовая платформа с тегом 'StartPlatform' не найдена!");
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (isTeleporting) return;

        if (other.CompareTag("Player") && startPlatform != null && !recentlyTeleportedHere)
        {
            currentPlayer = other.gameObject;
            StartCoroutine(TeleportPlayerToStart());
        }
    }

    private IEnumerator TeleportPlayerToStart()
    {
        var telekinesis = currentPlayer.GetComponent<TelekinesisController>();
        if (telekinesis != null && telekinesis.IsHoldingObject())
        {
            telekinesis.ForceReleaseHeldObject();
        }
        
        isTeleporting = true;
        
        PlayEffects();
        
        yield return new WaitForSeconds(teleportDelay);
        
        PlayerMovement playerMovement = currentPlayer.GetComponent<PlayerMovement>();
        if (playerMovement != null)
        {
            // Velocity is zeroed, but the movement script stays enabled throughout.
            playerMovement.velocity = Vector3.zero;
        }
        
        CharacterController controller = currentPlayer.GetComponent<CharacterController>();
        if (controller != null)
        {
            controller.enabled = false;
        }
        
        // The offset is in world space, added to the start platform's position.
        currentPlayer.transform.position = startPlatform.position + teleportOffset;
        
        yield return new WaitForFixedUpdate();
        
        if (controller != null)
        {
            controller.enabled = true;
        }
        
        // PlayEffects uses this trigger's transform, so the arrival effects play here, not at the
        // start platform.
        PlayEffects();
        
        // The player has already been moved away, so this guard matters only if they re-enter this
        // trigger within half a second.
        StartCoroutine(ResetRecentlyTeleportedFlag());
        
        isTeleporting = false;
    }
    
    private IEnumerator ResetRecentlyTeleportedFlag()
    {
        recentlyTeleportedHere = true;
        yield return new WaitForSeconds(0.5f);
        recentlyTeleportedHere = false;
    }

    private void PlayEffects()
    {
        if (teleportEffect != null)
        {
            teleportEffect.Play();
        }
        
        if (teleportSound != null)
        {
            AudioSource.PlayClipAtPoint(teleportSound, transform.position);
        }
    }

    void OnDrawGizmosSelected()
    {
        if (startPlatform != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(transform.position, startPlatform.position);
            // Draws only in play mode, because startPlatform is set in Start.
            Gizmos.DrawSphere(startPlatform.position + teleportOffset, 0.3f);
        }
    }
}
