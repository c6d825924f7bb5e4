/*
 * Lets the player grab, steer, rotate, throw and freeze Rigidbody objects picked by a ray from the
 * screen centre. Right mouse grabs the nearest allowed hit and, each frame, sets its velocity
 * toward a point at currentDistance in front of the camera. Left mouse freezes an object as
 * kinematic and adds it to the shared ObjectMaterialSwitcher.fixedObjects list, or unfreezes it.
 * Each frame the held and fixed state is reported to EnduranceManager, frozen objects are dropped
 * once endurance runs out, and a loop sound fades in or out; every path that drops the held object
 * ends in ReleaseObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class TelekinesisController : MonoBehaviour
{
    /// <summary>
    /// Null when nothing is held; otherwise the held Transform's GameObject.
    /// </summary>
    public GameObject HeldObject => grabbedObject != null ? grabbedObject.gameObject : null;
    [Header("Telekinesis Settings")]
    public LayerMask manipulableLayer;
    public float moveSpeed = 10f;
    public float verticalSpeed = 5f;
    public float scrollSpeed = 5f;
    public float rotationSpeed = 200f;
    public float minDistance = 2f;
    public float maxDistance = 20f;
    public float impulseForce = 10f;
    [Header("Audio")]
    public AudioSource loopAudioSource;
    public AudioClip throwClip;
    public AudioSource throwAudioSource;
    public float loopVolumeSpeed = 2f;
    [Range(0f, 1f)] public float maxLoopVolume = 0.5f;

    /// <summary>
    /// The volume the loop sound moves toward: maxLoopVolume while telekinesis is active, otherwise
    /// 0.
    /// </summary>
    private float loopTargetVolume = 0f;

    private Rigidbody grabbedObjectRb = null;
    private Transform grabbedObject;
    /// <summary>
    /// Camera-to-object holding distance, set at grab time and changed by the scroll wheel within
    /// minDistance to maxDistance.
    /// </summary>
    private float currentDistance;
    private bool rotatingX = false;
    private bool rotatingY = false;
    private bool rotatingZ = false;
    private Camera playerCamera;

    private bool originalGravity;
    private float originalDrag;
    private RigidbodyConstraints originalConstraints;
    private bool originalKinematic;
    private Vector3 lastObjectPosition;

    private void Start()
    {
        if (CameraManager.Instance != null)
        {
            playerCamera = CameraManager.Instance.MainCamera;
        }
        else
        {
            Debug.LogError("CameraManager.Instance is null");
        }
    }

    private void Update()
    {
        // These flags are written before the camera check, so EnduranceManager sees the current
        // state even while no camera is cached.
        EnduranceManager.Instance.IsHoldingObject = grabbedObject != null;
        EnduranceManager.Instance.IsFixingObjects = ObjectMaterialSwitcher.fixedObjects.Count > 0;

        if (playerCamera == null)
        {
            return;
        }

        // Telekinesis counts as active while anything is held or any object in the shared list is
        // frozen, even if nothing is held.
        bool telekinesisActive = grabbedObject != null || ObjectMaterialSwitcher.fixedObjects.Count > 0;

        EnduranceManager.Instance.IsTelekinesisActive = telekinesisActive;
        EnduranceManager.Instance.IsHoldingObject = grabbedObject != null;
        EnduranceManager.Instance.IsFixingObjects = ObjectMaterialSwitcher.fixedObjects.Count > 0;

        // Input runs first, so the drain check sees this frame's fixes and releases, while the
        // loop sound follows the state computed before input.
        HandleInput();
        HandleFixedObjectEndurance();
        UpdateLoopSound(telekinesisActive);
    }

    private void HandleInput()
    {
        if (playerCamera == null)
        {
            return;
        }

        Ray ray = playerCamera.ScreenPointToRay(new Vector2(Screen.width / 2, Screen.height / 2));

        // ЛКМ: взять / отпустить с фиксаций
        if (Input.GetMouseButtonDown(0))
        {
            // Left click toggles freezing on the first manipulableLayer hit within 20 units.
            if (Physics.Raycast(ray, out RaycastHit hit, 20f, manipulableLayer))
            {
                GameObject obj = hit.collider.gameObject;

                // ⛔ Сначала проверка на барьер:
                if (obj.layer == LayerMask.NameToLayer("PlayerBarrier") || hit.transform.IsChildOf(GameManager.Instance.player.transform))
                {
                    // Barrier hits and the player's own parts end all input handling for this
                    // frame, including the right-mouse checks below.
                    return; // если барьер — игнорируем сразу
                }

                Rigidbody rb = obj.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    // A kinematic object is unfrozen to fall freely and removed from the list; a
                    // free object is frozen only while endurance is above zero.
                    if (rb.isKinematic)
                    {
                        rb.isKinematic = false;
                        rb.useGravity = true;
                        rb.drag = 0;
                        rb.angularVelocity = Vector3.zero;
                        rb.constraints = RigidbodyConstraints.None;
                        ObjectMaterialSwitcher.fixedObjects.Remove(obj);
                    }
                    else if (EnduranceManager.Instance.currentEndurance > 0f)
                    {
                        rb.velocity = Vector3.zero;
                        rb.angularVelocity = Vector3.zero;
                        rb.useGravity = false;
                        rb.isKinematic = true;
                        // The Contains guard keeps duplicates out of the shared list.
                        if (!ObjectMaterialSwitcher.fixedObjects.Contains(obj))
                        {
                            ObjectMaterialSwitcher.fixedObjects.Add(obj);
                        }
                    }
                }
            }
        }

        // ПКМ: начать тянуть, учитывая только Manipulable
        if (Input.GetMouseButtonDown(1))
        {
            if (EnduranceManager.Instance.currentEndurance <= 0f) return;

            // RaycastAll does not return hits in order, so they are sorted nearest first and the
            // loop takes the first allowed one.
            RaycastHit[] hits = Physics.RaycastAll(ray, 20f);
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            foreach (RaycastHit hit in hits)
            {
                GameObject hitObj = hit.collider.gameObject;

                // Barrier colliders are passed through here, while any other layer outside the
                // mask blocks the ray; a wall in front of a crate stops the grab.
                if (hitObj.layer == LayerMask.NameToLayer("PlayerBarrier"))
                    continue; // игнорируем барьеры

                // Tests the hit layer's bit in the mask; layer 8, for example, is bit value 256.
                if (((1 << hitObj.layer) & manipulableLayer) == 0)
                {
                    Debug.Log("Blocked by: " + hitObj.name);
                    break;
                }

                // Standing on the object, or the object being part of the player, also ends the
                // search instead of looking further along the ray.
                if (IsPlayerStandingOnObject(hit.collider))
                {
                    Debug.LogWarning("Cannot manipulate object - player is standing on it!");
                    break;
                }

                // Запрет захвата собственных детей
                if (hit.transform.IsChildOf(GameManager.Instance.player.transform))
                {
                    Debug.LogWarning("Cannot manipulate player's child object!");
                    break;
                }

                // Допустим — хватаем
                grabbedObject = hit.transform;
                grabbedObjectRb = grabbedObject.GetComponent<Rigidbody>();
                if (grabbedObjectRb == null)
                {
                    // Without a Rigidbody the grab is undone and nothing is held.
                    grabbedObject = null;
                    break;
                }

                originalGravity = grabbedObjectRb.useGravity;
                originalDrag = grabbedObjectRb.drag;
                originalConstraints = grabbedObjectRb.constraints;
                originalKinematic = grabbedObjectRb.isKinematic;

                // A frozen object becomes dynamic for steering, with gravity off, drag 10,
                // rotation and Y position frozen so steering moves it only horizontally, and it
                // leaves the fixed list.
                if (grabbedObjectRb.isKinematic)
                {
                    grabbedObjectRb.isKinematic = false;
                    grabbedObjectRb.useGravity = false;
                    grabbedObjectRb.drag = 10f;
                    grabbedObjectRb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
                    ObjectMaterialSwitcher.fixedObjects.Remove(grabbedObject.gameObject);
                }

                // The object is held at its current range from the camera.
                currentDistance = Vector3.Distance(playerCamera.transform.position, grabbedObject.position);
                lastObjectPosition = grabbedObject.position;
                break;
            }
        }


        // При зажатой ПКМ
        if (Input.GetMouseButton(1) && grabbedObject != null)
        {
            HandleTelekinesisMovement();

            // Middle click while holding throws the object along the camera forward, only if
            // TryConsume(3f) succeeds; full physics is restored before the impulse.
            if (Input.GetMouseButtonDown(2) && grabbedObjectRb != null && EnduranceManager.Instance.TryConsume(3f))
            {
                grabbedObjectRb.useGravity = true;
                grabbedObjectRb.drag = 0f;
                grabbedObjectRb.constraints = RigidbodyConstraints.None;
                grabbedObjectRb.isKinematic = false;
                grabbedObjectRb.AddForce(playerCamera.transform.forward * impulseForce, ForceMode.Impulse);
                ObjectMaterialSwitcher.fixedObjects.Remove(grabbedObject.gameObject);
                ReleaseObject(true);
                if (throwClip != null && throwAudioSource != null)
                {
                    throwAudioSource.PlayOneShot(throwClip);
                }
            }

            if (Input.GetMouseButtonDown(0))
            {
                // Left click while holding freezes the object where it is and drops the reference;
                // without endurance the object falls instead.
                if (grabbedObjectRb != null && EnduranceManager.Instance.currentEndurance > 0f)
                {
                    // Полная остановка перед фиксацией
                    grabbedObjectRb.velocity = Vector3.zero;
                    grabbedObjectRb.angularVelocity = Vector3.zero;
                    grabbedObjectRb.useGravity = false;
                    grabbedObjectRb.isKinematic = true;
                    grabbedObjectRb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;

                    if (!ObjectMaterialSwitcher.fixedObjects.Contains(grabbedObject.gameObject))
                    {
                        ObjectMaterialSwitcher.fixedObjects.Add(grabbedObject.gameObject);
                    }

                    // Passing false leaves isKinematic set, so the object stays frozen.
                    ReleaseObject(false);
                }
                else
                {
                    // Без выносливости объект не фиксируется, а падает
                    ReleaseWithPhysics();
                }
            }
        }

        // Отпускаем ПКМ — включаем физику
        if (Input.GetMouseButtonUp(1) && grabbedObject != null)
        {
            // Letting go of right mouse always drops the object under gravity.
            ReleaseWithPhysics();
        }
    }

    /// <summary>
    /// Returns true only while the player's CharacterController is grounded and a downward sphere
    /// cast or centre ray reaches targetCollider or one of its children; a missing GameManager,
    /// player or controller returns false.
    /// </summary>
    private bool IsPlayerStandingOnObject(Collider targetCollider)
    {
        if (GameManager.Instance == null || GameManager.Instance.player == null)
            return false;

        CharacterController playerController = GameManager.Instance.player.GetComponent<CharacterController>();
        if (playerController == null)
            return false;

        // Проверка isGrounded
        if (!playerController.isGrounded)
            return false;

        // Увеличенный радиус проверки
        float radius = 0.25f;

        // Дистанция вниз — на основе высоты игрока плюс запас
        float castDistance = playerController.height / 2f + 0.3f;

        // The origin sits 0.2 above the player's position, and the cast reaches half the height
        // plus 0.3; a height of 2 gives 1.3 units of travel.
        Vector3 origin = GameManager.Instance.player.transform.position + Vector3.up * 0.2f;

        // Only manipulableLayer colliders are hit, and each hit is compared against the target and
        // all of its child colliders.
        RaycastHit[] hits = Physics.SphereCastAll(origin, radius, Vector3.down, castDistance, manipulableLayer);

        foreach (var hit in hits)
        {
            foreach (var col in targetCollider.GetComponentsInChildren<Collider>())
            {
                if (hit.collider == col)
                {
                    Debug.DrawRay(origin, Vector3.down * hit.distance, Color.green, 2f);
                    return true;
                }
            }
        }

        // Доп. одиночный рейкаст по центру (если объект очень тонкий)
        if (Physics.Raycast(origin, Vector3.down, out RaycastHit singleHit, castDistance))
        {
            // This ray has no layer mask and keeps only its first hit, so the first collider
            // below, of any layer, decides the result.
            if (singleHit.collider == targetCollider || singleHit.collider.transform.IsChildOf(targetCollider.transform))
            {
                Debug.DrawRay(origin, Vector3.down * singleHit.distance, Color.blue, 2f);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs each frame while right mouse is held. With a 1, 2 or 3 key down, scrolling rotates the
    /// object and skips positioning for that frame; otherwise scrolling changes the holding
    /// distance and the velocity is steered toward the hold point.
    /// </summary>
    private void HandleTelekinesisMovement()
    {
        // Вращение / изменение дистанции с колесиком
        rotatingX = Input.GetKey(KeyCode.Alpha1);
        rotatingY = Input.GetKey(KeyCode.Alpha2);
        rotatingZ = Input.GetKey(KeyCode.Alpha3);
        float scrollInput = Input.GetAxis("Mouse ScrollWheel");

        if ((rotatingX || rotatingY || rotatingZ) && Mathf.Abs(scrollInput) > 0.01f)
        {
            // Жёсткое вращение, конкретной инерцией которое не перекрывает
            grabbedObjectRb.angularVelocity = Vector3.zero;

            // Rotation step in degrees: a scroll of 0.1 at speed 200 and 60 fps gives about 0.33
            // degrees.
            float angle = scrollInput * rotationSpeed * Time.deltaTime;

            Quaternion targetRotation = Quaternion.identity;

            // Held keys combine and are applied X, then Y, then Z in the object's local frame.
            if (rotatingX) targetRotation *= Quaternion.Euler(angle, 0, 0);
            if (rotatingY) targetRotation *= Quaternion.Euler(0, angle, 0);
            if (rotatingZ) targetRotation *= Quaternion.Euler(0, 0, angle);

            grabbedObjectRb.MoveRotation(grabbedObjectRb.rotation * targetRotation);
            return;
        }
        else
        {
            // A scroll of 0.1 at scrollSpeed 5 moves the hold point 0.5 units, clamped to 2 to 20
            // by default.
            currentDistance = Mathf.Clamp(currentDistance + scrollInput * scrollSpeed, minDistance, maxDistance);
        }

        // Движение через velocity
        Vector3 direction = playerCamera.transform.position + playerCamera.transform.forward * currentDistance - grabbedObjectRb.position;
        float distance = direction.magnitude;
        Vector3 dirNormalized = direction.normalized;

        float springStrength = 600f;   // Более высокое притяжение
        float maxSpeed = 50f;          // Очень высокий предел
        float responsiveness = 0.75f;  // Более точный контроль

        // Speed is distance times 600 times fixedDeltaTime; at the default 0.02 that is 12 per
        // unit of distance, capped at 50, so beyond about 4.2 units the object moves at the cap.
        Vector3 targetVelocity = dirNormalized * distance * springStrength * Time.fixedDeltaTime;

        if (targetVelocity.magnitude > maxSpeed)
            targetVelocity = targetVelocity.normalized * maxSpeed;

        grabbedObjectRb.angularVelocity = Vector3.zero;
        // A Lerp factor of 0.75 keeps a quarter of the old velocity each frame; angular velocity
        // is zeroed so the object does not spin while carried.
        grabbedObjectRb.velocity = Vector3.Lerp(grabbedObjectRb.velocity, targetVelocity, responsiveness);
    }
   

    /// <summary>
    /// Lets the held object go under gravity, with its velocity cleared.
    /// </summary>
    public void Release()
    {
        if (HeldObject != null)
        {
            Debug.Log("[DEBUG] Releasing object: " + HeldObject.name);
            Rigidbody rb = HeldObject.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.useGravity = true;
                rb.drag = 0f;
                rb.constraints = RigidbodyConstraints.None;
                rb.velocity = Vector3.zero; // Сбрасываем любые оставшиеся силы
            }
            // The default restorePhysics makes the object dynamic again.
            ReleaseObject();
        }
    }


    /// <summary>
    /// While anything is frozen, this calls SetContinuousDrain(2f) each frame; once
    /// HasEnough(0.01f) fails, every frozen object gets physics back and the list is emptied.
    /// </summary>
    private void HandleFixedObjectEndurance()
    {
        if (ObjectMaterialSwitcher.fixedObjects.Count == 0)
            return;

        EnduranceManager.Instance.SetContinuousDrain(2f);

        if (!EnduranceManager.Instance.HasEnough(0.01f))
        {
            // Removals are collected separately so the shared collection is not modified during
            // its own foreach.
            List<GameObject> toRemove = new List<GameObject>();

            foreach (GameObject obj in ObjectMaterialSwitcher.fixedObjects)
            {
                Rigidbody rb = obj.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.isKinematic = false;
                    rb.useGravity = true;
                    rb.drag = 0f;
                    rb.constraints = RigidbodyConstraints.None;
                }
                toRemove.Add(obj);
            }
            foreach (var obj in toRemove)
            {
                ObjectMaterialSwitcher.fixedObjects.Remove(obj);
            }
        }
    }

    private void ReleaseWithPhysics()
    {
        // Restores gravity and clears drag, spin and constraints but keeps the current linear
        // velocity, then takes the object off the fixed list before the reference is dropped.
        if (grabbedObjectRb != null)
        {
            grabbedObjectRb.useGravity = true;
            grabbedObjectRb.drag = 0f;
            grabbedObjectRb.angularVelocity = Vector3.zero;
            grabbedObjectRb.constraints = RigidbodyConstraints.None;
            grabbedObjectRb.isKinematic = false;

            ObjectMaterialSwitcher.fixedObjects.Remove(grabbedObject.gameObject);
        }

        ReleaseObject();
    }

    private void ReleaseObject(bool restorePhysics = true)
    {
        // Only kinematic is turned off here; gravity, drag and constraints are left to the caller.
        if (restorePhysics && grabbedObjectRb != null)
        {
            grabbedObjectRb.isKinematic = false;
        }

        grabbedObject = null;
        grabbedObjectRb = null;
    }

    private void UpdateLoopSound(bool shouldBePlaying)
    {
        if (shouldBePlaying)
        {
            if (!loopAudioSource.isPlaying)
            {
                loopAudioSource.Play();
            }
            loopTargetVolume = maxLoopVolume;
        }
        else
        {
            loopTargetVolume = 0f;
        }

        // плавное изменение громкости
        loopAudioSource.volume = Mathf.MoveTowards(loopAudioSource.volume, loopTargetVolume, loopVolumeSpeed * Time.deltaTime);

        // остановка после затухания
        if (loopAudioSource.volume == 0f && loopAudioSource.isPlaying)
        {
            loopAudioSource.Stop();
        }
    }
    public bool IsHoldingObject()
    {
        return grabbedObject != null;
    }

    public void ForceReleaseHeldObject()
    {
        // Unlike ReleaseWithPhysics, this leaves the object in the fixed list; FinishPlatform
        // clears that list right after calling it.
        if (grabbedObject != null)
        {
            grabbedObjectRb.useGravity = true;
            grabbedObjectRb.drag = 0f;
            grabbedObjectRb.angularVelocity = Vector3.zero;
            grabbedObjectRb.constraints = RigidbodyConstraints.None;
            grabbedObjectRb.isKinematic = false;

            ReleaseObject();
        }
    }

    public void ReleaseAllFixedObjects()
    {
        // Iterating over a copy lets the shared list change inside the loop; destroyed objects
        // compare equal to null and are skipped, and the list is cleared at the end regardless.
        foreach (GameObject obj in new List<GameObject>(ObjectMaterialSwitcher.fixedObjects))
        {
            if (obj != null)
            {
                Rigidbody rb = obj.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.isKinematic = false;
                    rb.useGravity = true;
                    rb.drag = 0f;
                    rb.constraints = RigidbodyConstraints.None;
                }

                ObjectMaterialSwitcher.UnfixObject(obj);
            }
        }

        ObjectMaterialSwitcher.fixedObjects.Clear();
    }

    public void ResetTelekinesisState()
    {
        // Если что-то сейчас взято — торможение и отпустить
        if (grabbedObject != null)
        {
            ReleaseWithPhysics();
        }

        // Отпускаем все разбросанные объекты
        ReleaseAllFixedObjects();

        // Гасим звук телекинеза
        loopAudioSource.Stop();
        loopTargetVolume = 0f;

        // Обнуляем кеши масштабирования по выносливости
        EnduranceManager.Instance.IsTelekinesisActive = false;
        EnduranceManager.Instance.IsHoldingObject = false;
        EnduranceManager.Instance.IsFixingObjects = false;
    }
}
