/*
 * Keeps a persistent endurance pool as a singleton. Every frame it either drains the pool or
 * refills it. Drain comes from two flags set by other code: fixing objects costs 2 per second and
 * holding costs 1, and the two add together. With neither flag set, the pool refills at regenRate.
 * When the pool hits zero, HandleDepletion makes the player drop the held object, restores physics
 * on every fixed object and empties the shared fixed set. Refill then waits regenDelay seconds.
 * Listeners get (current, max) through OnEnduranceChanged after each change.
 */
using UnityEngine;

public class EnduranceManager : MonoBehaviour
{
    public static EnduranceManager Instance;

    public float maxEndurance = 10f;
    public float regenRate = 1f;
    /// <summary>
    /// Seconds spent at zero before refilling starts; private, so it is not set from the inspector.
    /// </summary>
    private float regenDelay = 1.5f;
    public float currentEndurance;

    public bool IsHoldingObject { get; set; }
    public bool IsFixingObjects { get; set; }
    public bool IsTelekinesisActive { get; set; }


    /// <summary>
    /// Update overwrites this from the flags on every frame when not depleted, so a rate given to
    /// SetContinuousDrain does not survive past the next frame.
    /// </summary>
    private float continuousDrainRate = 0f;

    private bool isDepleted = false;
    private float regenDelayTimer = 0f;

    [System.Serializable]
    public class EnduranceEvent : UnityEngine.Events.UnityEvent<float, float> { }
    public EnduranceEvent OnEnduranceChanged;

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
            return;
        }

        currentEndurance = maxEndurance;
        // Inspector-assigned listeners receive the full starting value during Awake.
        OnEnduranceChanged?.Invoke(currentEndurance, maxEndurance);
    }

    private void Update()
    {
        // While depleted, the flags are ignored, so holding or fixing cannot drain the pool during
        // the delay.
        if (isDepleted)
        {
            // После обнуления ждём задержку и потом стабильно восстанавливаем
            regenDelayTimer += Time.deltaTime;
            if (regenDelayTimer >= regenDelay)
            {
                currentEndurance += regenRate * Time.deltaTime;
                currentEndurance = Mathf.Min(currentEndurance, maxEndurance);
                OnEnduranceChanged?.Invoke(currentEndurance, maxEndurance);

                // With regenRate 1 and a frame of 0.02 s, the first refill frame adds 0.02, which
                // is above 0.01, so the depleted state usually ends after one refill frame.
                if (currentEndurance > 0.01f)
                {
                    isDepleted = false;
                    regenDelayTimer = 0f;
                }
            }
            return;
        }

        float totalDrain = 0f;

        // Example: both flags set gives 3 per second, so a full pool of 10 runs out in about 3.3
        // seconds.
        if (IsFixingObjects) totalDrain += 2f;
        if (IsHoldingObject) totalDrain += 1f;

        if (totalDrain > 0f)
        {
            continuousDrainRate = totalDrain;

            currentEndurance -= continuousDrainRate * Time.deltaTime;
            currentEndurance = Mathf.Max(0f, currentEndurance);
            OnEnduranceChanged?.Invoke(currentEndurance, maxEndurance);

            // Mathf.Max has already clamped the value, so reaching exactly zero is what triggers
            // depletion.
            if (currentEndurance <= 0f)
            {
                HandleDepletion();
                return;
            }
        }
        else
        {
            continuousDrainRate = 0f;

            // Восстановление при всех false-флагах
            if (currentEndurance < maxEndurance)
            {
                currentEndurance += regenRate * Time.deltaTime; // стандартная регенерация
                currentEndurance = Mathf.Min(currentEndurance, maxEndurance);
                OnEnduranceChanged?.Invoke(currentEndurance, maxEndurance);
            }
        }
    }

    public void SetContinuousDrain(float rate)
    {
        continuousDrainRate = rate;
    }

    public void ResetDrain()
    {
        continuousDrainRate = 0f;
    }

    /// <summary>
    /// All or nothing: if the amount is larger than what is left, nothing is taken and false is
    /// returned. Reaching zero here does not trigger depletion by itself.
    /// </summary>
    public bool TryConsume(float amount)
    {
        if (currentEndurance >= amount)
        {
            currentEndurance -= amount;
            OnEnduranceChanged?.Invoke(currentEndurance, maxEndurance);
            return true;
        }
        return false;
    }

    private void HandleDepletion()
    {
        currentEndurance = 0f;
        isDepleted = true;
        regenDelayTimer = 0f;

        ResetDrain();

        // Without a GameManager nothing is released or unfixed; only the zero value and the delay
        // apply.
        if (GameManager.Instance != null)
        {
            TelekinesisController controller = GameManager.Instance.player.GetComponent<TelekinesisController>();
            if (controller != null)
            {
                controller.ForceReleaseHeldObject();
            }

            // Each fixed body goes back to normal dynamic physics with no drag or constraints.
            foreach (var fixedObj in ObjectMaterialSwitcher.fixedObjects)
            {
                Rigidbody rb = fixedObj.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.isKinematic = false;
                    rb.useGravity = true;
                    rb.drag = 0f; // восстановление нормального drag, если нужно
                    rb.constraints = RigidbodyConstraints.None;
                }
            }

            // Emptying the shared set lets ObjectMaterialSwitcher restore these objects' original
            // materials on its next Update.
            ObjectMaterialSwitcher.fixedObjects.Clear();
        }
    }

    // Метод проверки возможности статичной траты (для удержания объекта на месте)
    public bool HasEnough(float amount)
    {
        return currentEndurance >= amount;
    }
}
