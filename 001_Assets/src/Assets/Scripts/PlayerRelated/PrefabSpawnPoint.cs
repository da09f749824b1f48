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
    }
}
