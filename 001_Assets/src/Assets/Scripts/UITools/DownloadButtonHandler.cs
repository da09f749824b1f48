/*
 * Opens the configured link on click, and deactivates its own GameObject at Start on mobile
 * platforms.
 */
using UnityEngine;

public class DownloadButtonHandler : MonoBehaviour
{
    [SerializeField]
    private string link;

    public void OnClick()
    {
        Application.OpenURL(link);
    }

    void Start()
    {
        if (Application.isMobilePlatform)
        {
            gameObject.SetActive(false);
        }
    }
}
