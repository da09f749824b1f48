/*
 * Serializable data for one tutorial step. It holds how long to wait before the step, which action
 * to run, and the objects that action takes. The meaning of each object depends on the action, as
 * set out in TutorialScript's table.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Data
{
    [Serializable]
    public class ScriptedEvent
    {
        public float Delay
        {
            get { return delay; }
        }

        public Actions Action
        {
            get { return action; }
        }

        public GameObject[] Params
        {
            get { return objectIndexParams; }
        }

        [SerializeField] private float delay;
        [SerializeField] private Actions action;
        [SerializeField] private GameObject[] objectIndexParams;
    }
}
