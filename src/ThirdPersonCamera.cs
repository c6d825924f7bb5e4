/*
 * Orbits the camera around target from mouse input. It places the camera at cameraOffset rotated
 * by yaw and pitch, and eases position and rotation toward that pose in LateUpdate.
 */
using UnityEngine;

public class ThirdPersonCamera : MonoBehaviour
{
    public Transform target;
    public Vector3 cameraOffset = new Vector3(-0.5f, 1.5f, -3f);
    public float mouseSensitivity = 2f;
    public float smoothSpeed = 10f;

    private float yaw;
    private float pitch = 10f;

    private void Start()
    {
        Vector3 rotationEuler = transform.eulerAngles;
        yaw = rotationEuler.y;
        // Euler x reads 0..360, so an upward tilt is taken back to a negative pitch.
        pitch = rotationEuler.x > 180f ? rotationEuler.x - 360f : rotationEuler.x;
        Cursor.lockState = CursorLockMode.Locked;
    }

    private void LateUpdate()
    {
        float mouseX = Input.GetAxis("Mouse X") * mouseSensitivity;
        float mouseY = Input.GetAxis("Mouse Y") * mouseSensitivity;

        yaw += mouseX;
        pitch -= mouseY;
        // Pitch is limited to between 30 degrees up and 75 degrees down; moving the mouse up
        // lowers pitch, which tilts the view upward.
        pitch = Mathf.Clamp(pitch, -30f, 75f);

        Vector3 playerPosition = target.position;
        Quaternion rotation = Quaternion.Euler(pitch, yaw, 0);
        Vector3 desiredPosition = playerPosition + rotation * cameraOffset;

        // The Lerp factor is smoothSpeed times deltaTime; at 10 and 60 fps, each frame closes
        // about 17% of the gap.
        transform.position = Vector3.Lerp(transform.position, desiredPosition, smoothSpeed * Time.deltaTime);
        transform.rotation = Quaternion.Lerp(transform.rotation, rotation, smoothSpeed * Time.deltaTime);
    }
}
