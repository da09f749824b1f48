/*
 * Resizes a fixed-column GridLayoutGroup to fill its RectTransform's width on Start and OnEnable.
 * Spacing and padding are a fraction of that width, and cell height keeps the cell's current
 * height-to-width ratio. Any other constraint throws.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Utilities
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(GridLayoutGroup))]
    public class GridScaler : MonoBehaviour
    {
        [SerializeField]
        private float spacing;

        private RectTransform rect;
        private GridLayoutGroup grid;

        private float aspect;

        void Start()
        {
            UpdateScale();
        }

        void OnEnable()
        {
            UpdateScale();
        }

        void UpdateScale()
        {
            Init();

            if (grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                Rect r = rect.rect;
                float size = r.width * spacing;
                int padding = Mathf.RoundToInt(size);
                grid.spacing = Vector2.one * size;
                grid.padding = new RectOffset(padding, padding, padding, padding);

                int cols = grid.constraintCount;

                // For example, a width of 400 with spacing 0.02 gives gaps of 8. With 4 columns
                // the cell width is (400 - 16 - 24) / 4 = 90, and a 100 by 150 cell's ratio of 1.5
                // gives a height of 135.
                float desiredWidth = r.width;
                desiredWidth -= size * 2;
                desiredWidth -= size * (cols - 1);
                desiredWidth /= cols;

                float desiredHeight = desiredWidth * aspect;

                grid.cellSize = new Vector2(desiredWidth, desiredHeight);
            }
            else
            {
                throw new Exception("Only supports fixed columns");
            }
        }

        void Init()
        {
            rect = GetComponent<RectTransform>();
            grid = GetComponent<GridLayoutGroup>();
            // The ratio is re-read on each call from the current cell, which the previous call
            // sized with that same ratio, so it stays stable across calls.
            aspect = grid.cellSize.y / grid.cellSize.x;
        }
    }
}
