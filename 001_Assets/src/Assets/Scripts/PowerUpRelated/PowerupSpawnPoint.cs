/*
 * Power-up spawn point that reuses PrefabSpawnPoint's prefab spawning unchanged.
 */
using Assets.Scripts.Vallelio;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PowerUpRelated
{
    public class PowerupSpawnPoint : PlayerRelated.PrefabSpawnPoint
    {
    }
}
