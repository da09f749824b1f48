using Assets.Scripts.Tutorial.Data;
using UnityEngine;

namespace Assets.Scripts.Tutorial
{
    public class TutorialEvent : MonoBehaviour
    {
        [SerializeField] private ScriptedEvent[] events;
    }
}
