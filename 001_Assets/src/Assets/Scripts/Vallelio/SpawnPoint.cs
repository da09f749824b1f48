/*
 * Base spawn point; subclasses supply the object by overriding SpawnObject, and the base version
 * returns null. Spawn stores the result, hands it to the enclosing TutorialScript for cleanup when
 * there is one, then raises OnSpawn. The tutorial is looked up in Start, so a Spawn call before
 * Start skips that registration.
 */
using System;
using Assets.Scripts.Tutorial;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Vallelio {
    public class SpawnPoint : MonoBehaviour {

        public Action<GameObject> OnSpawn;
        [SerializeField] private bool spawnOnStart;
        public GameObject Spawned { get; protected set; }

        private TutorialScript tutorial;

        //Server side: spawns when the tutorial starts, and the spawned object goes with the tutorial
        private void Start() {
            tutorial = GetComponentInParent<TutorialScript>();
            if (spawnOnStart && NetworkServer.active) {
                Spawn();
            }
        }

        public void Spawn() {
            Spawned = SpawnObject();
            if (tutorial != null) {
                tutorial.AddCleanup(Spawned);
            }
            if (OnSpawn != null) {
                OnSpawn(Spawned);
            }
        }

        protected virtual GameObject SpawnObject() {
            return null;
        }
    }
}
