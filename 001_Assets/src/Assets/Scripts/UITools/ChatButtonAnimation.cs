/*
 * Eases a RectTransform's scale toward full size after Open, or toward zero after Close, a little
 * each frame in Update. Until either is called the target is the zero vector.
 */
using UnityEngine;

namespace Assets.Scripts.UITools
{
    public class ChatButtonAnimation : MonoBehaviour
    {
        [SerializeField]
        private float speed;

        private Vector3 targetScale;
        private RectTransform tf;

        public void Open()
        {
            targetScale = new Vector3(1, 1, 1);
        }

        public void Close()
        {
            targetScale = new Vector3(0, 0, 1);
        }

        void Awake()
        {
            tf = GetComponent<RectTransform>();
        }

        void Update()
        {
            if (Better.Difference(tf.localScale.x, targetScale.x) > .001f)
            {
                Vector3 tempScale = tf.localScale;
                // Copying x into y keeps both axes equal, so the scale stays uniform while it
                // eases.
                tempScale.y = tempScale.x;
                tempScale = Vector3.Lerp(tempScale, targetScale, Time.deltaTime * speed);

                tf.localScale = tempScale;
            }
            else
            {
                // Once Better.Difference of the x scales is .001 or less, the scale snaps to the
                // exact target.
                tf.localScale = targetScale;
            }
        }
    }
}
