// The player's movement (input, server movement, position sync, bumps) in the prefabs and scenes.
using UnityEngine;

namespace Example
{
    public static class Movement
    {
        public static void Player(Prefabs assets, GameObject player)
        {
        }

        public static void Server(Settings settings)
        {
        }

        public static void Client(Settings settings, Transform canvas)
        {
        }

        public static void ClientGame(Settings settings, Transform hud)
        {
        }
    }
}
