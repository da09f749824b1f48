// Every weapon type in the prefabs and scenes: each weapon prefab holds its type's scripts.
using UnityEngine;

namespace Example
{
    public static class WeaponTypes
    {
        /// <summary>Called after Firing.Weapons, before the player is built (assets.Weapons are the player's ranks).</summary>
        public static void Prefabs(Prefabs assets)
        {
        }

        public static void ClientGame(Settings settings, Transform hud)
        {
        }
    }
}
