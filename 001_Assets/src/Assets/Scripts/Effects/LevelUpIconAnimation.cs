/*
 * Plays a level-up icon effect with two coroutines running side by side: one scales the rect along
 * a curve and the other fades the image alpha along another. Awake exposes the object through the
 * static instance.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LevelUpIconAnimation : MonoBehaviour
{
    public static LevelUpIconAnimation instance;

    [SerializeField]
    private float scaleSize;

    [SerializeField]
    private AnimationCurve scaleCurve;

    [SerializeField]
    private AnimationCurve fadeCurve;

    [SerializeField]
    private float animationSpeed;

    [SerializeField]
    private RectTransform rect;

    [SerializeField]
    private Image image;

    public void StartAnimation()
    {
        StartCoroutine(AnimateScale());
        StartCoroutine(Fade());
    }

    private IEnumerator AnimateScale()
    {
        float time = 0;

        while(time < 1)
        {
            var scale = scaleCurve.Evaluate(time) * scaleSize;
            rect.localScale = new Vector3(scale, scale, 1);
            // Both loops advance by deltaTime times animationSpeed, so each lasts about
            // 1/animationSpeed seconds; a speed of 2 gives half a second.
            time += Time.deltaTime * animationSpeed;

            yield return null;
        }
    }

    private IEnumerator Fade()
    {
        float time = 0;

        while(time < 1)
        {
            float alpha = fadeCurve.Evaluate(time);
            var col = image.color;
            col.a = alpha;
            image.color = col;

            time += Time.deltaTime * animationSpeed;

            yield return null;
        }

        // The last loop pass used a time below 1, so alpha is set to zero here to end fully
        // hidden.
        var c = image.color;
        c.a = 0;
        image.color = c;
    }

    private void Awake()
    {
        instance = this;
    }
}
