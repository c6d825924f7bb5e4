/*
 * Drives a CharacterController player each frame from keyboard input taken relative to the camera.
 * HandleMovement moves the player horizontally, handles sliding on steep slopes and applies base
 * gravity. HandleJump then adds buffered and coyote-time jumps, plus extra gravity for falling and
 * short hops, to the shared velocity, which the next frame's Move applies. Animator flags and
 * footstep loops follow the grounded, moving and running state set there. Update does nothing
 * until a camera transform is found, either in Start or by a coroutine that polls CameraManager.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(CharacterController))]
public class PlayerMovement : MonoBehaviour
{
    [Header("References")]
    public Transform modelTransform;
    public AudioSource walkAudio;
    public AudioSource runAudio;
    private bool onSteepSlope = false;
    private Vector3 groundNormal = Vector3.up;
    Transform cameraTransform;
    /// <summary>
    /// Seconds left in which a jump still counts after leaving the ground; refilled to coyoteTime
    /// on every grounded frame.
    /// </summary>
    private float coyoteTimeCounter = 0f;
    /// <summary>
    /// Seconds left in which an earlier Space press can still trigger a jump; set to jumpBufferTime
    /// on each press.
    /// </summary>
    private float jumpBufferCounter = 0f;

    [Header("Movement Settings")]
    public float walkSpeed = 5f;
    public float runSpeed = 8f;
    public float rotationSpeed = 10f;
    public float jumpHeight = 3.5f;
    public float gravity = -9.81f;
    public float airControlMultiplier = 5f;
    public float landingLockDuration = 0.3f;
    private Vector3 airMoveDirection = Vector3.zero;

    [Header("Jump Tuning")]
    public float fallMultiplier = 2.5f;
    public float lowJumpMultiplier = 2f;
    public float coyoteTime = 0.15f;
    public float jumpBufferTime = 0.15f;

    [Header("Slope Settings")]
    public float maxSlopeAngle = 45f;      
    public float slideSpeed = 5f;          

    private CharacterController controller;
    public Vector3 velocity;
    private bool isGrounded;
    private bool isRunning = false;
    private bool isMoving = false;
    private Animator animator;
    /// <summary>
    /// While set, grounded horizontal movement and jumps are blocked until landingLockTimer counts
    /// down to zero.
    /// </summary>
    private bool isLandingLocked = false;
    private float landingLockTimer = 0f;
    private bool justTeleported = false;
    public void MarkJustTeleported()
    {
        // Makes the next Update return early once, skipping movement, jumping and animation for
        // that frame.
        justTeleported = true;
    }
    private void Start()
    {
        controller = GetComponent<CharacterController>();
        animator = GetComponentInChildren<Animator>();
        Cursor.lockState = CursorLockMode.Locked;
        isGrounded = controller.isGrounded;

        if (CameraManager.Instance != null && CameraManager.Instance.MainCamera != null)
        {
            cameraTransform = CameraManager.Instance.MainCamera.transform;
        }
        else
        {
            Debug.LogWarning("Камера ещё не загружена. Повторная попытка будет выполнена позже.");
            StartCoroutine(WaitForCamera());
        }
    }

    private void Update()
    {
        if (justTeleported)
        {
            justTeleported = false;
            return; // Пропустить один кадр
        }
        // Movement is camera-relative, so the player stays idle until Start or WaitForCamera has
        // cached the camera transform.
        if (cameraTransform == null)
        {
            return;
        }

        HandleMovement();
        HandleJump();

        animator.SetBool("IsGrounded", isGrounded);
        // IsJumping needs an upward speed above 0.1 while airborne; IsFalling is also forced on by
        // a steep slope, even when grounded.
        animator.SetBool("IsJumping", !isGrounded && velocity.y > 0.1f);
        animator.SetBool("IsFalling", (!isGrounded && velocity.y <= 0f) || onSteepSlope);

        HandleFootstepSounds();
    }


    private void HandleMovement()
    {
        isGrounded = controller.isGrounded;

        // === [ПРОВЕРКА СКЛОНА] ===
        groundNormal = Vector3.up;
        onSteepSlope = false;
        // The ray starts at the player's position and reaches half the controller height plus 0.5,
        // so a height of 2 casts 1.5 units; no layer mask is passed.
        if (isGrounded && Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, controller.height / 2 + 0.5f))
        {
            groundNormal = hit.normal;
            float slopeAngle = Vector3.Angle(groundNormal, Vector3.up);
            // With maxSlopeAngle at 45, ground whose normal is tilted 50 degrees counts as steep,
            // which blocks walking and jumping and starts a slide.
            onSteepSlope = slopeAngle > maxSlopeAngle;
        }

        if (isGrounded && velocity.y < 0)
        {
            // A small constant downward speed, rather than zero, keeps the next Move pressing into
            // the ground so isGrounded stays set.
            velocity.y = -2f;
        }
        // Consumes GameManager's teleporting flag: vertical speed is zeroed once and the flag is
        // cleared, so fall speed built up before the teleport is dropped.
        if (GameManager.Instance.teleporting)
        {
            velocity.y = 0f;
            GameManager.Instance.teleporting = false;
        }
        if (isLandingLocked)
        {
            landingLockTimer -= Time.deltaTime;
            if (landingLockTimer <= 0f)
            {
                isLandingLocked = false;
            }
        }

        float horizontal = Input.GetAxisRaw("Horizontal");
        float vertical = Input.GetAxisRaw("Vertical");
        Vector3 input = new Vector3(horizontal, 0f, vertical).normalized;
        isMoving = input.magnitude > 0.1f;
        animator.SetBool("IsMoving", isMoving);

        // isRunning is only recomputed on the ground, so airborne frames keep the speed chosen at
        // take-off.
        if (isGrounded)
        {
            bool isMovingBackward = vertical < 0f;
            // Sideways input counts as forward, so strafing can run, but any backward component
            // stops running.
            bool isMovingForward = vertical > 0f || horizontal != 0f;

            isRunning = Input.GetKey(KeyCode.LeftShift) && isMovingForward && !isMovingBackward;
        }

        animator.SetBool("IsRunning", isRunning);

        float moveSpeed = isRunning ? runSpeed : walkSpeed;

        Vector3 camForward = cameraTransform.forward;
        Vector3 camRight = cameraTransform.right;
        // The camera axes are flattened onto the ground plane and renormalized, so looking up or
        // down does not slow or tilt movement.
        camForward.y = 0f;
        camRight.y = 0f;
        camForward.Normalize();
        camRight.Normalize();

        Vector3 motionInput = (camForward * vertical + camRight * horizontal);
        Vector3 moveDirection = Vector3.zero;

        if (isGrounded)
        {
            if (!isLandingLocked)
            {
                // The grounded direction is remembered as airMoveDirection so a jump carries it
                // into the air.
                moveDirection = motionInput.normalized;
                airMoveDirection = moveDirection;
            }
            else
            {
                moveDirection = Vector3.zero;
            }
        }
            else
        {
            // In the air, the remembered direction eases toward the input at airControlMultiplier
            // per second; at 5 and 60 fps, each frame closes about 8% of the gap. Renormalizing
            // keeps any remaining direction at full walk or run speed.
            airMoveDirection = Vector3.Lerp(airMoveDirection, motionInput, airControlMultiplier * Time.deltaTime);
            moveDirection = airMoveDirection.normalized;
        }



        // The model turns toward the flattened camera forward rather than the move direction, so
        // strafing keeps it facing the camera.
        if (moveDirection.magnitude >= 0.1f && !onSteepSlope)
        {
            controller.Move(moveDirection * moveSpeed * Time.deltaTime);

            Vector3 flatCamForward = cameraTransform.forward;
            flatCamForward.y = 0f;
            // Rotation is skipped when the camera looks nearly straight up or down, where the
            // flattened forward is too short for LookRotation.
            if (flatCamForward.sqrMagnitude > 0.01f)
            {
                Quaternion toRotation = Quaternion.LookRotation(flatCamForward, Vector3.up);
                modelTransform.rotation = Quaternion.Slerp(modelTransform.rotation, toRotation, rotationSpeed * Time.deltaTime);
            }
        }
        else if (onSteepSlope)
        {
            // Flipping the normal's y makes it point downhill, and projecting onto the slope keeps
            // it along the surface; a normal of (0.7, 0.7, 0) gives (0.7, -0.7, 0), which
            // normalizes to about (0.71, -0.71, 0).
            Vector3 slideDir = new Vector3(groundNormal.x, -groundNormal.y, groundNormal.z);
            slideDir = Vector3.ProjectOnPlane(slideDir, groundNormal).normalized;
            controller.Move(slideDir * slideSpeed * Time.deltaTime);

            animator.SetBool("IsFalling", true);
        }


        // Base gravity is added every frame, grounded or not, and the whole velocity is then
        // applied in a second Move.
        velocity.y += gravity * Time.deltaTime;
        controller.Move(velocity * Time.deltaTime);

        // The move direction, expressed in the model's local space, feeds the blend parameters,
        // damped over 0.1 seconds.
        Vector3 localVelocity = modelTransform.InverseTransformDirection(moveDirection);
        animator.SetFloat("Horizontal", localVelocity.x, 0.1f, Time.deltaTime);
        animator.SetFloat("Vertical", localVelocity.z, 0.1f, Time.deltaTime);
    }

    private void HandleJump()
    {
        // Буфер ввода
        if (Input.GetKeyDown(KeyCode.Space))
        {
            jumpBufferCounter = jumpBufferTime;
        }
        else
        {
            // Without a press the buffer counts down and goes negative once it has expired.
            jumpBufferCounter -= Time.deltaTime;
        }

        // Coyote Time
        if (isGrounded)
        {
            coyoteTimeCounter = coyoteTime;
        }
        else
        {
            coyoteTimeCounter -= Time.deltaTime;
        }

        // Мгновенный прыжок при нажатии
        if (Input.GetKeyDown(KeyCode.Space) && isGrounded && !isLandingLocked && !onSteepSlope)
        {
            // Take-off speed comes from v = sqrt(2gh): with jumpHeight 3.5 and gravity -9.81 it is
            // about 8.29. Clearing both counters keeps the buffered check below from firing again
            // in the same frame.
            velocity.y = Mathf.Sqrt(jumpHeight * -2f * gravity);
            jumpBufferCounter = 0f; // Сбросить буфер сразу
            coyoteTimeCounter = 0f;
        }

        // Если ранее была нажата кнопка (буфер) и игрок оказался на земле
        if (jumpBufferCounter > 0f && coyoteTimeCounter > 0f && !isLandingLocked && !onSteepSlope)
        {
            // This fires for a press made up to jumpBufferTime before landing, or for a press
            // within coyoteTime after walking off an edge.
            velocity.y = Mathf.Sqrt(jumpHeight * -2f * gravity);
            jumpBufferCounter = 0f;
            coyoteTimeCounter = 0f;
        }

        // Улучшенная гравитация
        if (velocity.y < 0)
        {
            // This adds to the base gravity from HandleMovement; with fallMultiplier at 2.5, falls
            // accelerate at 2.5 g in total.
            velocity.y += gravity * (fallMultiplier - 1f) * Time.deltaTime;
        }
        else if (velocity.y > 0 && !Input.GetKey(KeyCode.Space))
        {
            // Rising without Space held brings the total to 2 g at the default, so releasing early
            // shortens the jump.
            velocity.y += gravity * (lowJumpMultiplier - 1f) * Time.deltaTime;
        }
    }
    private void HandleFootstepSounds()
    {
        // Both loops stop when the player is airborne or idle; otherwise only the loop matching
        // isRunning plays, and a switch stops the other loop first.
        if (!isGrounded || !isMoving)
        {
            if (walkAudio.isPlaying) walkAudio.Stop();
            if (runAudio.isPlaying) runAudio.Stop();
            return;
        }

        if (isRunning)
        {
            if (!runAudio.isPlaying)
            {
                walkAudio.Stop();
                runAudio.Play();
            }
        }
        else
        {
            if (!walkAudio.isPlaying)
            {
                runAudio.Stop();
                walkAudio.Play();
            }
        }
    }

    private IEnumerator WaitForCamera()
    {
        // Ждём, пока CameraManager.Instance появится и найдёт камеру
        while (CameraManager.Instance == null || CameraManager.Instance.MainCamera == null)
        {
            // Polls once per frame until CameraManager exists and has a camera; it never times
            // out.
            yield return null;  // Ждём до следующего кадра
        }

        // Как только камера найдена, сохраняем её
        cameraTransform = CameraManager.Instance.MainCamera.transform;
        Debug.Log("Камера успешно найдена после задержки.");
    }
}
