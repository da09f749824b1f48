// The client's debug menu in the scene: the server list (SearchForServers, ConnectButton).
using Assets.Scripts.Vallelio;
using UnityEngine;

namespace Example
{
    public static class DebugMenu
    {
        public static void Client(Settings settings, Transform canvas, ServerJoiner joiner)
        {
        }
    }
}
