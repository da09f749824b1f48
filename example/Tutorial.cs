// The tutorial in the prefabs and scenes: the tutorial prefab and its scripted sequence.
using UnityEngine;

namespace Example
{
    public static class Tutorial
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
