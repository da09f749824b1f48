/*
 * Holds the game-wide hide-particles setting as a static flag and broadcasts changes through a
 * static event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class QualityControl : MonoBehaviour
{
    public delegate void VoidBool(bool hide);
    public static event VoidBool OnHideParticlesSwitch;
    public static bool hideParticles;

    public static void RaiseOnHideParticleSwitch(bool hideParticles)
    {
        // Stored before raising so listeners reading the flag see the new value.
        QualityControl.hideParticles = hideParticles;

        if(OnHideParticlesSwitch != null)
        {
            OnHideParticlesSwitch(QualityControl.hideParticles);
        }
    }

    void Start()
    {

    }
}
