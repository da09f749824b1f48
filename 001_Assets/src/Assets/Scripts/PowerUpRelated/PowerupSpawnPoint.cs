using Assets.Scripts.Vallelio;
using UnityEngine;
using UnityEngine.Networking;
using BetterUtil.Internal.Extensions;

namespace Assets.Scripts.PowerUpRelated
{
    public class PowerupSpawnPoint : PlayerRelated.PrefabSpawnPoint
    {
    }
}
