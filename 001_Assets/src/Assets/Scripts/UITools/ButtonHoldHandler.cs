/*
 * Turns pointer down and up events from the EventSystem into two serialized UnityEvents. The
 * OnDown and OnUp events add and remove runtime listeners on those same UnityEvents, so listeners
 * set in the inspector and in code both fire.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UITools
{
    public class ButtonHoldHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private UnityEvent onDown;
        [SerializeField] private UnityEvent onUp;

        public event UnityAction OnDown
        {
            // RemoveListener only affects listeners added at runtime, not persistent ones set in
            // the inspector.
            add { onDown.AddListener(value); }
            remove { onDown.RemoveListener(value); }
        }

        public event UnityAction OnUp
        {
            add { onUp.AddListener(value); }
            remove { onUp.RemoveListener(value); }
        }


        public void OnPointerDown(PointerEventData eventData)
        {
            onDown.Invoke();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            onUp.Invoke();
        }
    }
}
