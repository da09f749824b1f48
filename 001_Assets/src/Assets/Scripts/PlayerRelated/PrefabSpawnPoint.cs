/*
 * Creates its configured prefab at this point's position and rotation, then registers it with
 * NetworkServer.Spawn so clients receive a copy; this needs an active server.
 */
using Assets.Scripts.Vallelio;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.PlayerRelated;

namespace Assets.Scripts.PlayerRelated
{
    public class PrefabSpawnPoint : SpawnPoint
    {
        [SerializeField]
        protected GameObject prefab;

        protected override GameObject SpawnObject()
        {
            var spawned = Instantiate(prefab, transform.position, transform.rotation);
            NetworkServer.Spawn(spawned);
            return spawned;
        }
    }
}
