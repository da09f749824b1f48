/*
 * Sizes a Text's font from its RectTransform: fontSize becomes the width or height times ratio,
 * rounded. It is recomputed on layout, animation, enable and parent changes, in edit mode as well
 * as play mode. After a change it rebuilds the parent layout at once, so siblings react in the
 * same frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UITools
{
    public static class Extension
    {
        public static RectTransform Rect(this Component component)
        {
            // The as cast yields null when the transform is a plain Transform rather than a
            // RectTransform.
            return component.transform as RectTransform;
        }
    }

    [ExecuteInEditMode]
    [RequireComponent(typeof(Text))]
    public class VerticalTextFit : UIBehaviour
    {
        private RectTransform rect;
        private Text text;

        [SerializeField]
        private float ratio = .5f;

        [SerializeField]
        private RectTransform.Axis scaleAxis = RectTransform.Axis.Vertical;

        [System.NonSerialized]
        private int previousSize;
        
        protected override void Awake()
        {
            rect = GetComponent<RectTransform>();
            text = GetComponent<Text>();
            UpdateSize();
        }

        protected override void OnEnable()
        {
            UpdateSize();
        }

        protected override void Start()
        {
            UpdateSize();
        }

        protected override void OnDidApplyAnimationProperties()
        {
            UpdateSize();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            UpdateSize();
        }

        protected override void OnTransformParentChanged()
        {
            UpdateSize();
        }
        
        private void UpdateSize()
        {
            // Until Awake has cached the components there is nothing to size.
            if (rect == null) return;

            float compareSize = scaleAxis == RectTransform.Axis.Horizontal
                ? rect.rect.width
                : rect.rect.height;

            // With a height of 40 and a ratio of 0.5, the font size is 20.
            int size = Mathf.RoundToInt(compareSize * ratio);
        
            // Skipping an unchanged size avoids rebuilding the parent layout on every callback.
            // previousSize is not serialized, so it is 0 after load and a computed size of 0 is
            // never applied.
            if (size == previousSize)
            {
                return;
            }

            previousSize = size;
            text.fontSize = size;

            // Requires the object to have a parent transform.
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.Rect());
        }     
    }
}
