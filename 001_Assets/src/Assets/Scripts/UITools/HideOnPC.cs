/*
 * Leaves the object active only on mobile platforms; setting hideOnStart deactivates it
 * everywhere.
 */
using UnityEngine;

public class HideOnPC : MonoBehaviour
{
    [SerializeField]
    private bool hideOnStart;

    void Start()
    {
        gameObject.SetActive(Application.isMobilePlatform);

        if (hideOnStart)
            gameObject.SetActive(false);
    }
}
