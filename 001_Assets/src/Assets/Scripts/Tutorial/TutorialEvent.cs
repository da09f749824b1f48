/*
 * Runs a list of scripted tutorial steps in order on the parent TutorialScript, as a coroutine
 * started by Trigger.
 */
using System.Collections;
using Assets.Scripts.Tutorial.Data;
using UnityEngine;

namespace Assets.Scripts.Tutorial
{
    public class TutorialEvent : MonoBehaviour
    {
        [SerializeField] private ScriptedEvent[] events;

        private TutorialScript tutorial;

        public void Trigger()
        {
            // Each call starts its own coroutine, so triggering twice plays the list twice at the
            // same time.
            StartCoroutine(PlayEvents());
        }

        private IEnumerator PlayEvents()
        {
            foreach (ScriptedEvent scriptedEvent in events)
            {
                // Each delay counts from the previous step, not from the trigger. Delays of 1 and
                // 2 run the steps at 1 s and 3 s.
                yield return new WaitForSeconds(scriptedEvent.Delay);
                tutorial.Run(scriptedEvent.Action, scriptedEvent.Params);
            }
        }

        private void Awake()
        {
            tutorial = GetComponentInParent<TutorialScript>();
        }
    }
}
