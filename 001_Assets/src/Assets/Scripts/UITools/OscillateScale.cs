/*
 * Each frame sets a uniform x and y scale from curve at time in [0, 1). time advances by speed per
 * second and wraps to 0, so one cycle lasts 1/speed seconds.
 */
using UnityEngine;

namespace Assets.Scripts.UITools
{
    public class OscillateScale : MonoBehaviour
    {
        [SerializeField]
        private AnimationCurve curve;

        [SerializeField]
        private float speed;

        private RectTransform tf;

        private float time;

        void Awake()
        {
            tf = GetComponent<RectTransform>();
            time = 0;
        }

        void Update()
        {
            float scale = curve.Evaluate(time);
            tf.localScale = new Vector3(scale, scale, 1.0f);
            
            time += Time.deltaTime * speed;

            if (time >= 1.0f) time = 0.0f;
        }
    }
}
