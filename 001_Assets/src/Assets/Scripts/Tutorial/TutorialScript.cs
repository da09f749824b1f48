using System;
using System.Collections.Generic;
using Assets.Scripts.PortalRelated;
using Assets.Scripts.Tutorial.Data;
using Assets.Scripts.Utilities;
using BetterUtil;
using UnityEngine;

namespace Assets.Scripts.Tutorial
{
    public class TutorialScript : MonoBehaviour
    {
        public GameObject Player { get; set; }

        public Vector3 SpawnPosition
        {
            get { return spawnPosition.position; }
        }

        [SerializeField] private Transform spawnPosition;
        [SerializeField] private PortalScript portalScript;
        [SerializeField] private GameObject[] objectIndex;

        private Dictionary<Actions, Action<GameObject, GameObject[]>> enumToMethod;
        private List<GameObject> toCleanup;

        public GameObject GetObjectFromIndex(int i)
        {
            return objectIndex[i];
        }

        public void AddCleanup(GameObject go)
        {
            toCleanup.Add(go);
        }

        private void Awake()
        {
            toCleanup = new List<GameObject>();
        }

        private void OnDestroy()
        {
            foreach (GameObject go in toCleanup)
            {
                Destroy(go);
            }
        }
    }
}
