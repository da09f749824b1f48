/*
 * Links a UI Toggle to the shared hide-particles setting: Awake copies the setting onto the
 * toggle, QualityToggle pushes the toggle's state back out, and LogQuality reports it to Unity
 * Analytics.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Assets.Scripts.SceneElements;
using UnityEngine.Analytics;

public class QualityToggleButton : MonoBehaviour
{
    [SerializeField]
    private GameObject particlesOn;

    [SerializeField]
    private GameObject particlesOff;

    private Toggle toggle;

    private void Awake()
    {
        toggle = GetComponent<Toggle>();
        toggle.isOn = QualityControl.hideParticles;
    }

    public void QualityToggle(bool hideParticles)
    {
        // The toggle's isOn decides the value, whatever argument arrives.
        hideParticles = toggle.isOn;
        QualityControl.RaiseOnHideParticleSwitch(hideParticles);

        particlesOn.SetActive(hideParticles);
        particlesOff.SetActive(!hideParticles);
    }

    public void LogQuality()
    {
        Analytics.CustomEvent("qualitySetting", new System.Collections.Generic.Dictionary<string, object>
        {
            { "quality", QualityControl.hideParticles ? "low" : "high" }
        });

    }
}
