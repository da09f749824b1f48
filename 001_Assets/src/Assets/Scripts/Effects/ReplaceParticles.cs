/*
 * Swaps a particle object for a sprite replacement, plus optional lighting, whenever the shared
 * hide-particles setting is on.
 */
using UnityEngine;

public class ReplaceParticles : MonoBehaviour
{
    [SerializeField]
    private GameObject particle;

    [SerializeField]
    private GameObject replacement;

    [SerializeField]
    private GameObject optionalLighting;

    [SerializeField]
    private bool waitForEnableToEnable;

    public void CheckQuality(bool hide)
    {
        if (replacement)
        {
            replacement.GetComponent<SpriteRenderer>().enabled = hide;
            if (optionalLighting != null)
            {
                optionalLighting.GetComponent<SpriteRenderer>().enabled = hide;
            }
            if(hide)
            {
                particle.SetActive(false);
            }          
        }
        // With waitForEnableToEnable set, particles shown again are not re-activated here; only
        // the replacement branch above can turn the particle off.
        if(!waitForEnableToEnable)
            if (particle)
                particle.SetActive(!hide);
    }

    private void OnEnable()
    {
        QualityControl.OnHideParticlesSwitch += CheckQuality;
        // Applied at once because a switch raised while disabled was not heard.
        CheckQuality(QualityControl.hideParticles);
    }

    private void OnDisable()
    {
        QualityControl.OnHideParticlesSwitch -= CheckQuality;
    }
}
