/*
 * Carries everything GameManager.AddPlayer and CreatePlayer need to build a joining player.
 * AddPlayer may replace StartPosition with a tutorial spawn point.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Vallelio
{
    public class AddPlayerData
    {
        public NetworkConnection Connection { get; set; }
        public GameObject PlayerPrefab { get; set; }
        public Vector3 StartPosition { get; set; }
        public Quaternion StartRotation { get; set; }
        public string Name { get; set; }
        public PlayerJoinMessage Msg { get; set; }
        public short ControllerId { get; set; }
    }
}
