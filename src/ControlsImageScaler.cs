/*
 * Keeps this Image's rect scaled evenly so a 1920x1080 layout fits the screen, in the editor as
 * well as in play. It recomputes on wake, on every rect size change, and every frame during play.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
[RequireComponent(typeof(Image))]
public class ControlsImageScaler : MonoBehaviour
{
    private RectTransform rectTransform;
    private Image image;
    private float originalAspect = 16f / 9f;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        image = GetComponent<Image>();
        
        UpdateImageScale();
    }

    void OnRectTransformDimensionsChange()
    {
        UpdateImageScale();
    }

    void Update()
    {
        if (Application.isPlaying)
        {
            UpdateImageScale();
        }
    }

    private void UpdateImageScale()
    {
        if (rectTransform == null || image == null)
            return;

        // If the screen is wider than 16:9, the rect height sets the scale; otherwise the width
        // does. For example, a rect 1080 high on an ultrawide screen gives a scale of 1.0.
        float scaleFactor = (float)Screen.width / Screen.height > originalAspect ? 
            rectTransform.rect.height / 1080f : 
            rectTransform.rect.width / 1920f;

        rectTransform.localScale = new Vector3(scaleFactor, scaleFactor, 1f);
    }
}
