using UnityEngine;

public class HideOnMobile : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
        // Decided once at Start: the object is shown only on non-mobile platforms.
        gameObject.SetActive(!Application.isMobilePlatform);
    }
}
