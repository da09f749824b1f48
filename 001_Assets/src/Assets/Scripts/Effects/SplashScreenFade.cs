/*
 * Fades a set of splash images out after a delay, then deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class SplashScreenFade : MonoBehaviour
{
    [SerializeField]
    private bool isEnabled;
    [SerializeField]
    private Image[] pieces;

    [SerializeField]
    private float fadeSpeed;

    [SerializeField]
    private float fadeDelay;

    private float curTime;

    private void Awake()
    {
        if(!isEnabled)
        {
            gameObject.SetActive(false);

            isEnabled = true;

            gameObject.SetActive(true);
        }
    }

    private void Update()
    {
        if (curTime >= fadeDelay)
        {
            foreach (var piece in pieces)
            {
                // Turning off raycasts once fading starts stops the pieces from blocking input
                // underneath.
                piece.raycastTarget = false;
                Color c = piece.color;
                c.a -= fadeSpeed * Time.deltaTime;
                piece.color = c;
            }
        }
        else
            curTime += Time.deltaTime;

        // Only the first piece is checked; with fadeSpeed 2 from full alpha, the fade ends after
        // half a second.
        if (pieces[0].color.a <= 0)
            gameObject.SetActive(false);
    }
}
