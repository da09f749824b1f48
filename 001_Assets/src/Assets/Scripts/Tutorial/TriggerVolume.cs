/*
 * Fires a serialized event when a collider with the given tag, belonging to the tutorial's player,
 * enters the trigger. The tutorial is the nearest TutorialScript among this object's parents.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Tutorial
{
    [System.Serializable]
    public class UnityEvent_GameObject : UnityEvent<GameObject>
    {
    }

    public class TriggerVolume : MonoBehaviour
    {
        [SerializeField] private bool onlyTriggerOnce;
        [SerializeField] private string objectTag;
        [SerializeField] private UnityEvent OnEnter;

        private bool triggered;
        private TutorialScript tutorial;

        private void Awake()
        {
            tutorial = GetComponentInParent<TutorialScript>();
        }

        //Only the tutorial's own player, which is known on the server only
        private void OnTriggerEnter2D(Collider2D other)
        {
            // The root check means any child collider of the player counts. The tag comparison is
            // exact.
            if ((onlyTriggerOnce && triggered) || other.tag != objectTag || other.transform.root.gameObject != tutorial.Player)
            {
                return;
            }
            // The flag is set on every valid entry, but it only blocks later entries when
            // onlyTriggerOnce is set.
            triggered = true;
            OnEnter.Invoke();
        }
    }
}
