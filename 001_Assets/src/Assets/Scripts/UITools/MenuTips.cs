/*
 * Cycles tips on a Text. Every tipCooldown seconds, Update starts a fade coroutine for the next
 * tip and advances the index with wrap-around. The fade sets the text alpha from fadeCurve, scaled
 * by the alpha the Text had in the editor. Awake captures that alpha before hiding the text.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UITools
{
    public class MenuTips : MonoBehaviour
    {

        [SerializeField]
        private Text text;

        [SerializeField]
        private AnimationCurve fadeCurve;

        [SerializeField]
        private float fadeSpeed;

        [SerializeField]
        private float tipCooldown;

        [SerializeField]
        private string[] tips;

        private float visibleAlpha;

        private int curIndex;
        private float curTipCooldown;

        private IEnumerator FadeTip(string tip)
        {
            float step = 0.0f;

            // step climbs from 0 to 1 at fadeSpeed per second, so a fadeSpeed of 0.5 gives a 2
            // second fade.
            while (step < 1.0f)
            {
                float eval = fadeCurve.Evaluate(step);

                Color color = text.color;
                color.a = visibleAlpha * eval;
                text.color = color;

                // The string is swapped only while the curve is at or below zero, so the new tip
                // never shows up partway through the fade.
                if (eval <= 0)
                {	
                    text.text = tip;
                }
                
                step += Time.deltaTime * fadeSpeed;
                yield return null;
            }
        }

        void Awake()
        {
            visibleAlpha = text.color.a;
            Color temp = text.color;
            temp.a = 0.0f;
            text.color = temp;
        }

        void Update()
        {
            // curTipCooldown starts at 0, so the first tip begins on the first frame. tips must
            // hold at least one entry.
            curTipCooldown = Mathf.Max(0.0f, curTipCooldown - Time.deltaTime);

            if (curTipCooldown <= 0.0f)
            {
                StartCoroutine(FadeTip(tips[curIndex]));

                // With 3 tips, index 2 wraps to (2 + 1) % 3 = 0.
                curIndex = (curIndex + 1) % tips.Length;

                curTipCooldown = tipCooldown;
            }
        }
    }
}
