/*
 * Reports an object as in view when its pivot falls on screen in front of the camera and a ray
 * from the camera toward it is not first stopped by some other collider.
 */
using UnityEngine;

public static class TelekinesisUtils
{
    public static bool IsObjectInView(Camera cam, GameObject obj, float maxAngle = 30f)
    {
        Vector3 viewportPoint = cam.WorldToViewportPoint(obj.transform.position);
        // Viewport x and y run from 0 to 1 across the screen, and z > 0 means the point is in
        // front of the camera.
        bool inViewBounds = viewportPoint.z > 0 && viewportPoint.x > 0 && viewportPoint.x < 1 && viewportPoint.y > 0 && viewportPoint.y < 1;

        if (!inViewBounds)
        {
            return false;
        }

        Ray ray = new Ray(cam.transform.position, obj.transform.position - cam.transform.position);
        RaycastHit hit;
        // The ray reaches 100 units, and a miss counts as visible. A hit on the object itself or
        // on any of its parents also passes.
        if (Physics.Raycast(ray, out hit, 100f))
        {
            if (hit.collider.gameObject != obj && !obj.transform.IsChildOf(hit.collider.transform))
            {
                return false;
            }
        }
        return true;
    }
}
