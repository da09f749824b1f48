// The server's operations in the scenes (management web API, announcements, ping, keep-alive).
using Assets.Scripts.Vallelio;
using UnityEngine;

namespace Example
{
    public static class Operations
    {
        public static void Server(Settings settings, HotNetworkManager manager)
        {
        }

        public static void Client(Settings settings, Transform canvas)
        {
        }
    }
}
