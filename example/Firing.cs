// Firing in the prefabs and scenes: the weapons' projectiles, the player's health and heat.
using UnityEngine;

namespace Example
{
    public static class Firing
    {
        /// <summary>Called with the weapon prefabs built (assets.Weapons), before the player.</summary>
        public static void Weapons(Prefabs assets)
        {
        }

        public static void Player(Prefabs assets, GameObject player)
        {
        }

        public static void ClientGame(Settings settings, Transform hud)
        {
        }
    }
}
