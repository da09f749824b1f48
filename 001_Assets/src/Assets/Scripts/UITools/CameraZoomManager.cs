/*
 * Smoothly changes an orthographic camera's size. SetSize records the current size and a target of
 * baseSize times the multiplier, and Update interpolates between them over zoomDuration seconds.
 */
using UnityEngine;

namespace Assets.Scripts.UITools
{
    public class CameraZoomManager : MonoBehaviour
    {
        [SerializeField]
        private float baseSize = 15;

        [SerializeField]
        private float zoomDuration = 2.0f;

        private Camera _camera;

        private bool adjust;
        private float previousSize;
        private float targetSize;
        private float elapsed;

        void Awake()
        {
            _camera = GetComponent<Camera>();
            targetSize = previousSize = baseSize;
        }

        void Update()
        {
            if (adjust && _camera != null)
            {
                // elapsed is the fraction of the zoom completed. With zoomDuration 2 it reaches 1
                // after 2 seconds, and Mathf.Lerp clamps it so the size never passes the target.
                elapsed += Time.deltaTime / zoomDuration;
                _camera.orthographicSize = Mathf.Lerp(previousSize, targetSize, elapsed);

                if (elapsed >= 1f)
                {
                    elapsed = 0;
                    previousSize = targetSize;
                    adjust = false;
                }
            }
        }

        public void SetSize(float multiplier)
        {
            // Starting from the live size lets a call made mid-zoom carry on from where the camera
            // is. _camera is set in Awake, so this needs Awake to have run.
            previousSize = _camera.orthographicSize;
            targetSize = baseSize * multiplier;
            elapsed = 0;
            adjust = true;
        }
    }
}
