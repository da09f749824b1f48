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
    }
}
