/*
 * Server-side controller for one tutorial instance. Run looks up an action in a table built in
 * Awake and calls the matching RPC on the Player's TutorialPlayerController. Scene objects are
 * turned into their index in objectIndex, so the client can find its own copy. AddCleanup collects
 * extra objects that OnDestroy removes together with this tutorial.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.PortalRelated;
using Assets.Scripts.Tutorial.Data;
using Assets.Scripts.Utilities;
using BetterUtil;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Tutorial
{
    public class TutorialScript : MonoBehaviour
    {
        /// <summary>
        /// Set from outside; Run and TriggerVolume both rely on it being the tutorial's player.
        /// </summary>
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

        /// <summary>
        /// toCleanup is created in Awake, so this works only after Awake has run.
        /// </summary>
        public void AddCleanup(GameObject go)
        {
            toCleanup.Add(go);
        }

        //Server side: plays the action on the tutorial's player, the objects go to its client by their index
        public void Run(Actions action, GameObject[] parameters)
        {
            // An action that is not in the table throws KeyNotFoundException from the dictionary
            // lookup.
            enumToMethod[action](Player, parameters);
        }

        private int IndexOf(GameObject go)
        {
            // Returns -1 when the object is not listed in objectIndex.
            return Array.IndexOf(objectIndex, go);
        }

        private static TutorialPlayerController Controller(GameObject player)
        {
            return player.GetComponent<TutorialPlayerController>();
        }

        private void Awake()
        {
            toCleanup = new List<GameObject>();
            enumToMethod = new Dictionary<Actions, Action<GameObject, GameObject[]>>
            {
                { Actions.BlackBars, (player, objects) => Controller(player).RpcBlackBars() },
                { Actions.UnBlackBars, (player, objects) => Controller(player).RpcUnBlackBars() },
                { Actions.Freeze, (player, objects) => Controller(player).RpcFreeze() },
                { Actions.Unfreeze, (player, objects) => Controller(player).RpcUnfreeze() },
                { Actions.ShowText, (player, objects) => Controller(player).RpcShowText(IndexOf(objects[0])) },
                //The first object's text goes into the second
                { Actions.SetText, (player, objects) => Controller(player).RpcSetText(objects[0].GetComponent<Text>().text, IndexOf(objects[1])) },
                { Actions.DestroyObject, (player, objects) => Controller(player).RpcDestroyObject(IndexOf(objects[0])) },
                //Flips the object from its state in the prefab
                { Actions.SetActive, (player, objects) => Controller(player).RpcSetActive(IndexOf(objects[0]), !objects[0].activeSelf) },
                { Actions.EndTutorial, (player, objects) =>
                    {
                        // The client is told to end first, and then the server copy is destroyed,
                        // which also destroys everything in toCleanup.
                        Controller(player).RpcEndTutorial();
                        Destroy(gameObject);
                    }
                }
            };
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
