using System;
using Assets.Scripts.Tutorial;
using UnityEngine;

namespace Assets.Scripts.Vallelio {
    public class SpawnPoint : MonoBehaviour {

        public Action<GameObject> OnSpawn;
        [SerializeField] private bool spawnOnStart;
        public GameObject Spawned { get; protected set; }

        private TutorialScript tutorial;
    }
}
