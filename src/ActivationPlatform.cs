/*
 * Acts as a trigger plate that counts colliders tagged requiredTag on the "Manipulated" layer and
 * switches linkedObject only when that count crosses between zero and non-zero. Start puts the
 * linked object in its rest state: off when disableObjectInitially is set, on otherwise.
 * Activation flips it to the opposite state and plays activationSound once per change.
 * ResetPlatform clears the count and returns the object to its rest state without playing the
 * sound.
 */
using UnityEngine;

public class ActivationPlatform : MonoBehaviour
{
    [Tooltip("Объект, который будет включаться/выключаться при активации")]
    public GameObject linkedObject;
    
    [Tooltip("Какой тег должен быть у объекта, чтобы платформа активировалась")]
    public string requiredTag = "Item1";
    
    [Tooltip("Звук, который будет играть при активации")]
    public AudioClip activationSound;
    
    [Tooltip("Если отмечено, объект будет выключен при старте и включаться при активации")]
    [SerializeField]
    private bool disableObjectInitially = true;

    private AudioSource audioSource;
    private bool isActive = false;
    /// <summary>
    /// Number of qualifying colliders inside the trigger right now. A count, not a flag, so one
    /// item leaving while another stays does not deactivate the plate.
    /// </summary>
    private int validObjectsOnPlatform = 0;
    private bool initialObjectState;

    private void Start()
    {
        // May be null when no AudioSource is attached; UpdatePlatformState checks for that before
        // playing.
        audioSource = GetComponent<AudioSource>();
        
        if (linkedObject != null)
        {
            initialObjectState = linkedObject.activeSelf;
            
            if (disableObjectInitially)
            {
                linkedObject.SetActive(false);
            }
            else
            {
                linkedObject.SetActive(true);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Both the tag and the layer must match, so a correctly tagged object on another layer
        // neither raises nor lowers the count.
        if (other.CompareTag(requiredTag) && other.gameObject.layer == LayerMask.NameToLayer("Manipulated"))
        {
            validObjectsOnPlatform++;
            UpdatePlatformState();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag(requiredTag) && other.gameObject.layer == LayerMask.NameToLayer("Manipulated"))
        {
            // The clamp keeps the count at zero when an exit arrives without a matching counted
            // entry.
            validObjectsOnPlatform = Mathf.Max(0, validObjectsOnPlatform - 1);
            UpdatePlatformState();
        }
    }

    private void UpdatePlatformState()
    {
        bool shouldBeActive = validObjectsOnPlatform > 0;
        
        // Only transitions do anything: with two items, the second entry moves the count from 1 to
        // 2, shouldBeActive stays true, and nothing toggles or sounds.
        if (shouldBeActive != isActive)
        {
            isActive = shouldBeActive;
            
            // Активируем/деактивируем объект
            if (linkedObject != null)
            {
                if (disableObjectInitially)
                {
                    // Объект выключен в начале, включаем при активации
                    linkedObject.SetActive(isActive);
                }
                else
                {
                    // Объект включен в начале, выключаем при активации
                    linkedObject.SetActive(!isActive);
                }
            }
            
            // Воспроизводим звук
            if (activationSound != null && audioSource != null)
            {
                audioSource.PlayOneShot(activationSound);
            }
        }
    }

    public void ResetPlatform()
    {
        validObjectsOnPlatform = 0;
        isActive = false;
        
        if (linkedObject != null)
        {
            // Sets the same rest state as Start. No sound plays because UpdatePlatformState is not
            // called here.
            linkedObject.SetActive(disableObjectInitially ? false : true);
        }
    }
}
