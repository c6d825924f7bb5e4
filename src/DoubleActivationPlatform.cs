/*
 * A two-group variant of the activation plate: qualifying colliders (tag plus "Manipulated" layer)
 * are counted, and on each zero/non-zero transition the spawn and despawn lists are set to
 * opposite states with a one-shot sound. Start hides one group depending on
 * disableSpawnGroupInitially. When a qualifying collider leaves, the plate also checks whether the
 * telekinesis controller is holding it. If so, and the object is not reported in view of the main
 * camera, it forces a release. ResetPlatform clears the count and restores both groups' rest
 * states silently.
 */
using System.Collections.Generic;
using UnityEngine;

public class DoubleActivationPlatform : MonoBehaviour
{
    [Header("Настройки активации")]
    [Tooltip("Тег объекта, который может активировать плиту")]
    public string requiredTag = "Item1";

    [Tooltip("Группа объектов, которые будут появляться при активации")]
    public List<GameObject> objectsToSpawn;

    [Tooltip("Группа объектов, которые будут исчезать при активации")]
    public List<GameObject> objectsToDespawn;

    [Tooltip("Звук при активации")]
    public AudioClip activationSound;

    [Tooltip("Если отмечено, группа Spawn будет выключена при старте")]
    public bool disableSpawnGroupInitially = true;

    private AudioSource audioSource;
    private bool isActive = false;
    /// <summary>
    /// Counts qualifying colliders inside the trigger; it is clamped at zero on exit so unmatched
    /// exits cannot make it negative.
    /// </summary>
    private int validObjectsOnPlatform = 0;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();

        // Выставляем начальное состояние объектов
        if (disableSpawnGroupInitially)
        {
            // Only the spawn group is hidden here; the despawn group keeps whatever active state
            // it has in the scene.
            foreach (var obj in objectsToSpawn)
            {
                if (obj != null)
                    obj.SetActive(false);
            }
        }
        else
        {
            // With the mapping inverted, the despawn list is the one hidden at rest, and the spawn
            // list keeps its scene state.
            foreach (var obj in objectsToDespawn)
            {
                if (obj != null)
                    obj.SetActive(false);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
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
            Debug.Log($"[DEBUG] Object exited: {other.name}");
            validObjectsOnPlatform = Mathf.Max(0, validObjectsOnPlatform - 1);
            UpdatePlatformState();

            // Принудительный сброс телекинеза, если удерживаемый объект ушёл с плиты
            TelekinesisController tk = FindObjectOfType<TelekinesisController>();
            // The controller is looked up on every qualifying exit rather than cached, and the
            // release is tied to the object that just left.
            if (tk.HeldObject != null)
            {
                // Matches either the collider's own object or a held object whose transform is
                // under the exiting collider's transform.
                if (tk.HeldObject == other.gameObject ||
                    tk.HeldObject.transform.IsChildOf(other.transform))
                {
                    // Проверяем видимость через камеру
                    if (!TelekinesisUtils.IsObjectInView(Camera.main, other.gameObject, 30f))
                    {
                        // Reached only when the held object left the plate and
                        // TelekinesisUtils.IsObjectInView, called with 30f, reports it out of the
                        // main camera's view.
                        tk.Release();
                    }
                }
            }

        }
    }

    private void UpdatePlatformState()
    {
        bool shouldBeActive = validObjectsOnPlatform > 0;

        // Both groups switch together, each into the opposite state of the other; with
        // disableSpawnGroupInitially off the mapping is inverted, so leaving restores the rest state.
        if (shouldBeActive != isActive)
        {
            // Example with disableSpawnGroupInitially on: the first item enters, the count goes 0
            // to 1, isActive becomes true, spawn objects turn on and despawn objects turn off.
            isActive = shouldBeActive;

            // Активируем/деактивируем spawn группу
            foreach (var obj in objectsToSpawn)
            {
                if (obj != null)
                    obj.SetActive(disableSpawnGroupInitially ? isActive : !isActive);
            }

            // Деактивируем/активируем despawn группу (противоположное состояние)
            foreach (var obj in objectsToDespawn)
            {
                if (obj != null)
                    obj.SetActive(disableSpawnGroupInitially ? !isActive : isActive);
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

        // Restores the rest state directly without calling UpdatePlatformState, so no sound plays.
        foreach (var obj in objectsToSpawn)
        {
            if (obj != null)
                obj.SetActive(disableSpawnGroupInitially ? false : true);
        }

        foreach (var obj in objectsToDespawn)
        {
            if (obj != null)
                obj.SetActive(disableSpawnGroupInitially ? true : false);
        }
    }
}
