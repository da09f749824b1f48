/*
 * Drives one player's status UI. Show and Hide toggle the Fitter object, ShowArrow and HideArrow
 * toggle the arrow, setProgress sets the weapon fill amount, and showGlow turns on the glow and
 * tints it. Each part except weaponFillImg is checked for null, so it may be left unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerStatus : MonoBehaviour
{
    public Text PlayerName;
    public Text WeaponName;
    public Text NumKills;
    public Image weaponFillImg;
    public Image Arrow;
    public GameObject Fitter;
    public GameObject Glow;

    public void Hide()
    {
        if (Fitter != null)
        {
            Fitter.SetActive(false);
        }
    }

    public void Show()
    {
        if (Fitter != null)
        {
            Fitter.SetActive(true);
        }
    }

    public void ShowArrow()
    {
        if (Arrow != null)
        {
            Arrow.enabled = true;
        }
    }

    public void HideArrow()
    {
        if (Arrow != null)
        {
            Arrow.enabled = false;
        }
    }

    public void setProgress(float progress)
    {
        // Image.fillAmount clamps to 0–1, and setProgress needs weaponFillImg to be assigned.
        weaponFillImg.fillAmount = progress;
    }

    public void showGlow(Color glowColor)
    {
        if (Glow == null)
        {
            return;
        }

        Glow.SetActive(true);
        // Only direct children of Glow with an Image are tinted; Glow itself and deeper children
        // keep their color.
        foreach (Transform child in Glow.transform)
        {
            if (child.GetComponent<Image>() != null)
            {
                child.GetComponent<Image>().color = glowColor;
            }
        }
    }

    public void hideGlow()
    {
        if (Glow == null)
        {
            return;
        }
        Glow.SetActive(false);
    }
}
