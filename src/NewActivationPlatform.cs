/*
 * A pressure plate. It counts the objects with the right tag on the "Manipulated" layer inside its
 * trigger, and it switches its linked object when both this plate and its optional paired plate
 * hold at least one. Each enter or exit rechecks both plates, so both update their own linked
 * objects as soon as the second plate is pressed or either is released.
 */
using UnityEngine;

public class NewActivationPlatform : MonoBehaviour
{
    [Tooltip("Объект, который будет включаться/выключаться при активации")]
    public GameObject linkedObject;

    [Tooltip("Какой тег должен быть у объекта, чтобы платформа активировалась")]
    public string requiredTag = "Item1";

    [Tooltip("Ссылка на вторую платформу, с которой нужно синхронизироваться")]
    [SerializeField] private NewActivationPlatform pairedPlatform;

    [Tooltip("Если отмечено, объект будет выключен при старте и включаться при активации")]
    [SerializeField] private bool disableObjectInitially = true;

    [Tooltip("Звук, который будет играть при активации")]
    public AudioClip activationSound;

    private AudioSource audioSource;
    private bool isActive = false;
    /// <summary>
    /// Counts valid colliders in the trigger, so the plate stays pressed until every one of them
    /// has left.
    /// </summary>
    private int validObjectsOnPlatform = 0;
    private bool initialObjectState;

    void Start()
    {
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
        if (IsValidObject(other))
        {
            validObjectsOnPlatform++;
            CheckDualActivation();
            // The partner is rechecked too, because its state depends on this plate's count.
            pairedPlatform?.CheckDualActivation();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (IsValidObject(other))
        {
            // Clamped at zero so that an exit with no matching enter cannot push the count below
            // zero.
            validObjectsOnPlatform = Mathf.Max(0, validObjectsOnPlatform - 1);
            CheckDualActivation();
            pairedPlatform?.CheckDualActivation();
        }
    }

    private bool IsValidObject(Collider other)
    {
        return other.CompareTag(requiredTag) && other.gameObject.layer == LayerMask.NameToLayer("Manipulated");
    }

    private bool IsLocallyActive()
    {
        return validObjectsOnPlatform > 0;
    }

    private void CheckDualActivation()
    {
        // With no partner, the local count decides alone. If A holds 1 and B holds 0, both stay
        // off until B gets an object.
        bool shouldBeActive = IsLocallyActive() && (pairedPlatform == null || pairedPlatform.IsLocallyActive());

        // Acting only when the state changes keeps the sound from replaying on every enter or
        // exit.
        if (shouldBeActive != isActive)
        {
            isActive = shouldBeActive;

            if (linkedObject != null)
            {
                // With disableObjectInitially set, the object shows while the plate is active;
                // otherwise it hides while active.
                linkedObject.SetActive(disableObjectInitially ? isActive : !isActive);
            }

            if (activationSound != null && audioSource != null)
            {
                // Needs an AudioSource already on this object; none is added.
                audioSource.PlayOneShot(activationSound);
            }
        }
    }

    /// <summary>
    /// Zeroes the count and puts the linked object back in its start state without playing a sound.
    /// The paired plate is not reset.
    /// </summary>
    public void ResetPlatform()
    {
        validObjectsOnPlatform = 0;
        isActive = false;

        if (linkedObject != null)
        {
            linkedObject.SetActive(disableObjectInitially ? false : true);
        }
    }
}
