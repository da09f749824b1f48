/*
 * On each left mouse press, raycasts through the current EventSystem at the mouse position and
 * logs every hit's depth and name. Passing the GameObject as log context lets the console select
 * it. Requires an EventSystem in the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Utilities
{
    public class ClickTracer : MonoBehaviour
    {
        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                Debug.Log("Mouse Down");
                PointerEventData pointerData = new PointerEventData(EventSystem.current);
                pointerData.position = Input.mousePosition;

                List<RaycastResult> list = new List<RaycastResult>();
                EventSystem.current.RaycastAll(pointerData, list);
                Debug.Log("Hits:");
                foreach (RaycastResult result in list)
                {
                    Debug.Log(result.depth + ": " + result.gameObject.name, result.gameObject);
                }
            }
        }
    }
}
