/*
 * Lets clients build a different prefab from the one the server spawns. Awake registers a spawn
 * handler for each pair, keyed by the server prefab's asset id. When the server spawns that
 * prefab, clients instantiate the paired client prefab at the given position with identity
 * rotation, and unspawning destroys the client object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Utilities;

namespace Assets.Scripts.Vallelio
{
    public class ClientServerSpawner : MonoBehaviour
    {

        [SerializeField]
        private List<ClientServerPrefab> spawnables;

        [Serializable]
        public class ClientServerPrefab {

            [SerializeField]
            private GameObject clientPrefab;

            [SerializeField]
            private GameObject serverPrefab;

            [NonSerialized]
            private NetworkHash128 assetID;

            [NonSerialized]
            private bool cached;

            public GameObject ServerPrefab { get { return serverPrefab; } }
            public GameObject ClientPrefab {  get { return clientPrefab; } }
            public NetworkHash128 AssetID {
                get {
                    // The asset id is read from the server prefab on first access and cached. The
                    // cache fields are non-serialized, so they start empty each session.
                    if (!cached) { cached = true; assetID = serverPrefab.GetComponent<NetworkIdentity>().assetId; }
                    return assetID;   
                }
            }
        }

        public static ClientServerSpawner Instance { get; private set; }

        public List<ClientServerPrefab> Spawnables {  get { return spawnables; } }

        public GameObject SpawnHandler(Vector3 position, NetworkHash128 hash)
        {

            // First throws when no pair's server prefab matches the hash.
            GameObject prefab = spawnables.First(g => g.ServerPrefab.GetComponent<NetworkIdentity>().assetId.Equals(hash)).ClientPrefab; 

            return GameObject.Instantiate(prefab, position, Quaternion.identity);
        }

        public void UnspawnHandler(GameObject go)
        {
            GameObject.Destroy(go);
        }

        private void Awake()
        {
            foreach(var pref in spawnables)
            {
                // Registration happens in Awake, so the handlers exist before any matching spawn
                // message is processed.
                ClientScene.RegisterSpawnHandler(pref.ServerPrefab.GetComponent<NetworkIdentity>().assetId, new SpawnDelegate(SpawnHandler), new UnSpawnDelegate(UnspawnHandler));
            }
        }
    }
}
