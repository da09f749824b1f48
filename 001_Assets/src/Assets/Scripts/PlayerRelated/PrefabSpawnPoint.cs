using Assets.Scripts.Vallelio;
using UnityEngine;
using UnityEngine.Networking;
using BetterUtil.Internal.Extensions;
using Assets.Scripts.PlayerRelated;

namespace Assets.Scripts.PlayerRelated
{
    public class PrefabSpawnPoint : SpawnPoint
    {
        [SerializeField]
        protected GameObject prefab;
    }
}
