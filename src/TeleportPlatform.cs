/*
 * Paired teleporter pad. When a Player-tagged collider enters, it releases any held object, plays
 * effects and waits teleportDelay. It then switches off movement and the CharacterController,
 * moves the player above the linked pad, and switches them back on over the next physics step and
 * frame. The destination pad sets a flag that blocks it for half a second or until the player
 * leaves it, so arriving does not send the player straight back. isTeleporting blocks a second
 * teleport from this pad while one is running.
 */
using UnityEngine;
using System.Collections;

public class TeleportPlatform : MonoBehaviour
{
    [Header("Teleport Settings")]
    public TeleportPlatform linkedPlatform;
    public float teleportDelay = 0.5f;
    public Vector3 teleportOffset = new Vector3(0, 0.5f, 0);
    
    [Header("Visual Effects")]
    public ParticleSystem teleportEffect;
    public AudioClip teleportSound;
    
    private bool isTeleporting = false;
    private GameObject currentPlayer;
    /// <summary>
    /// Set on this pad by the source pad when a player arrives here; while it is true, this pad
    /// ignores the player.
    /// </summary>
    private bool recentlyTeleportedHere = false;

    void OnTriggerEnter(Collider other)
    {
        if (isTeleporting) return;

        if (other.CompareTag("Player") && linkedPlatform != null && !recentlyTeleportedHere)
        {
            // The player is kept in a field for the coroutine, so each pad handles one teleport at
            // a time.
            currentPlayer = other.gameObject;
            StartCoroutine(TeleportPlayer());
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            recentlyTeleportedHere = false;
        }
    }
    
    private IEnumerator TeleportPlayer()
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
            // Movement is switched off and its velocity zeroed so that no leftover motion carries
            // over to the destination.
            playerMovement.enabled = false;
            playerMovement.velocity = Vector3.zero;
        }
        
        CharacterController controller = currentPlayer.GetComponent<CharacterController>();
        if (controller != null)
        {
            // The controller is off while the position is set, because an enabled
            // CharacterController can override a direct transform change.
            controller.enabled = false;
        }
        
        // Adds 0.5 along the pad's up axis and 0.1 along its forward axis on top of
        // teleportOffset. With an upright pad and the default offset, the player lands 1.0 above
        // the pivot and 0.1 forward.
        Vector3 safeTeleportOffset = linkedPlatform.transform.up * 0.5f + linkedPlatform.transform.forward * 0.1f;
        
        currentPlayer.transform.position = linkedPlatform.transform.position + linkedPlatform.teleportOffset + safeTeleportOffset;
        
        // Started on the destination so the flag lives there and its timer is not tied to this
        // pad; it is set before the controller is back on, so no physics step sends the player back.
        linkedPlatform.StartCoroutine(linkedPlatform.ResetRecentlyTeleportedFlag());
        
        // Waits for a physics step with the controller still off before switching it back on.
        yield return new WaitForFixedUpdate();
        
        if (controller != null)
        {
            controller.enabled = true;
        }
        
        if (playerMovement != null)
        {
            // MarkJustTeleported is called one frame before movement resumes.
            playerMovement.MarkJustTeleported();
            
            yield return null;
            
            playerMovement.enabled = true;
        }
        
        // The arrival effects play on the linked pad, at its position.
        linkedPlatform.PlayEffects();
        
        isTeleporting = false;
    }
    
    public IEnumerator ResetRecentlyTeleportedFlag()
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

    private void OnDrawGizmosSelected()
    {
        if (linkedPlatform != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(transform.position, linkedPlatform.transform.position);
            // The sphere marks only teleportOffset, not the extra up and forward offset added at
            // runtime.
            Gizmos.DrawSphere(linkedPlatform.transform.position + linkedPlatform.teleportOffset, 0.3f);
        }
    }
}
