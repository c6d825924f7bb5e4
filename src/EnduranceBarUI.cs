/*
 * Shows EnduranceManager's current endurance on a slider every frame; the slider's maximum is set
 * once at Start from maxEndurance.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnduranceBarUI : MonoBehaviour
{
    public Slider slider;

    void Start()
    {
        slider.maxValue = EnduranceManager.Instance.maxEndurance;
        slider.value = EnduranceManager.Instance.currentEndurance;
    }

    void Update()
    {
        slider.value = EnduranceManager.Instance.currentEndurance;
    }
}
