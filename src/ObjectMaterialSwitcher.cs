/*
 * Outlines manipulable objects with extra materials. Each frame it raycasts from the camera's
 * screen center and picks the nearest non-fixed object on manipulableLayer whose nearer hits are
 * all on the "PlayerBarrier" layer. It appends the normal outline material to that object. Objects
 * in the static fixedObjects set get the fixed outline instead. Objects that leave the set, or
 * lose the aim, get their cached original materials back. Other code changes the fixed set through
 * FixObject, UnfixObject and ClearAllFixedObjects; EnduranceManager also clears it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectMaterialSwitcher : MonoBehaviour
{
    public LayerMask manipulableLayer;
    public Material outlineMaterialNormal;
    public Material outlineMaterialFixed;

    private GameObject currentHighlightedObject;
    private GameObject previousHighlightedObject;

    /// <summary>
    /// Static, so every instance and other classes share one set, and it outlives scene loads.
    /// </summary>
    public static HashSet<GameObject> fixedObjects = new HashSet<GameObject>();
    /// <summary>
    /// Materials cached once per object before any outline is added; they are never removed, so
    /// later restores always use the first snapshot.
    /// </summary>
    private Dictionary<GameObject, Material[]> originalMaterials = new Dictionary<GameObject, Material[]>();
    /// <summary>
    /// Objects that got the fixed outline on an earlier frame, so ClearUnfixedVisuals can find the
    /// ones that have since left fixedObjects.
    /// </summary>
    private HashSet<GameObject> previouslyFixedObjects = new HashSet<GameObject>();

    private Camera playerCamera;

    private void Start()
    {
        if (CameraManager.Instance != null)
        {
            playerCamera = CameraManager.Instance.MainCamera;
        }
        else
        {
            Debug.LogError("CameraManager.Instance is null — убедитесь, что он есть в сцене.");
        }
    }

    private void Update()
    {
        if (playerCamera == null) return;

        HandleObjectHighlighting();
        UpdateFixedObjectsVisuals();
        ClearUnfixedVisuals();
    }

    private void HandleObjectHighlighting()
    {
        // Integer division: a 1920x1080 screen gives the point (960, 540).
        Vector2 screenCenter = new Vector2(Screen.width / 2, Screen.height / 2);
        Ray ray = playerCamera.ScreenPointToRay(screenCenter);
        RaycastHit[] hits = Physics.RaycastAll(ray, 20f);
        // RaycastAll returns hits in no set order, so they are sorted nearest first before the
        // blocking check relies on that order.
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

        previousHighlightedObject = currentHighlightedObject;
        currentHighlightedObject = null;

        foreach (var hit in hits)
        {
            GameObject hitObj = hit.collider.gameObject;
            // Fixed objects are never picked here, because their fixed outline must not be
            // replaced by the normal one.
            if (((1 << hitObj.layer) & manipulableLayer) == 0 || fixedObjects.Contains(hitObj)) continue;

            // Blocked if any nearer hit is not a barrier. With hits barrier, wall, box, the wall
            // blocks the box; with barrier, box, the box is chosen. A nearer fixed object also
            // blocks.
            bool blocked = false;
            foreach (var other in hits)
            {
                if (other.collider.gameObject == hitObj) break;
                if (other.collider.gameObject.layer != LayerMask.NameToLayer("PlayerBarrier"))
                {
                    blocked = true;
                    break;
                }
            }

            if (!blocked)
            {
                currentHighlightedObject = hitObj;

                if (currentHighlightedObject != previousHighlightedObject)
                {
                    if (previousHighlightedObject != null && !fixedObjects.Contains(previousHighlightedObject))
                        RestoreOriginalMaterials(previousHighlightedObject);
                }

                if (!originalMaterials.ContainsKey(currentHighlightedObject))
                    StoreOriginalMaterials(currentHighlightedObject);

                // Reapplied every frame, but always built from the cached originals, so outlines
                // do not pile up.
                ApplyHighlightMaterials(currentHighlightedObject, outlineMaterialNormal);
                return;
            }
        }

        // Nothing qualified this frame, so the last highlighted object loses its outline unless it
        // is fixed.
        if (previousHighlightedObject != null && !fixedObjects.Contains(previousHighlightedObject))
            RestoreOriginalMaterials(previousHighlightedObject);
    }

    /// <summary>
    /// Restores only kinematic and gravity settings; drag and constraints are left as they are.
    /// </summary>
    public static void ClearAllFixedObjects()
    {
        foreach (var obj in fixedObjects)
        {
            if (obj != null)
            {
                Rigidbody rb = obj.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.isKinematic = false;
                    rb.useGravity = true;
                }
            }
        }
        fixedObjects.Clear();
    }

    private void UpdateFixedObjectsVisuals()
    {
        foreach (var obj in fixedObjects)
        {
            if (obj != null)
            {
                // Recorded each frame so the object can be restored once it leaves fixedObjects.
                previouslyFixedObjects.Add(obj);
                if (!originalMaterials.ContainsKey(obj))
                    StoreOriginalMaterials(obj);
                ApplyHighlightMaterials(obj, outlineMaterialFixed);
            }
        }
    }

    private void ClearUnfixedVisuals()
    {
        // Removals are collected first, because removing from a HashSet while looping over it
        // throws.
        List<GameObject> toRemove = new List<GameObject>();
        foreach (var obj in previouslyFixedObjects)
        {
            if (!fixedObjects.Contains(obj))
            {
                RestoreOriginalMaterials(obj);
                toRemove.Add(obj);
            }
        }

        foreach (var obj in toRemove)
        {
            previouslyFixedObjects.Remove(obj);
        }
    }

    private void StoreOriginalMaterials(GameObject obj)
    {
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null)
        {
            originalMaterials[obj] = renderer.materials;
        }
    }

    private void ApplyHighlightMaterials(GameObject obj, Material outlineMat)
    {
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null && originalMaterials.ContainsKey(obj))
        {
            // Example: a renderer with two materials gets a three-slot array, with the outline in
            // the last slot.
            Material[] newMats = new Material[originalMaterials[obj].Length + 1];
            originalMaterials[obj].CopyTo(newMats, 0);
            newMats[newMats.Length - 1] = outlineMat;
            renderer.materials = newMats;
        }
    }

    private void RestoreOriginalMaterials(GameObject obj)
    {
        if (obj != null && originalMaterials.ContainsKey(obj))
        {
            Renderer renderer = obj.GetComponent<Renderer>();
            if (renderer != null)
            {
                renderer.materials = originalMaterials[obj];
            }
        }
    }

    /// <summary>
    /// Only changes the set; the fixed outline appears on the next Update.
    /// </summary>
    public static void FixObject(GameObject obj)
    {
        fixedObjects.Add(obj);
    }

    public static void UnfixObject(GameObject obj)
    {
        fixedObjects.Remove(obj);
    }
}
