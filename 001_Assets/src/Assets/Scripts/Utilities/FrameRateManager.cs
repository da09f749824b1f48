/*
 * Sets Application.targetFrameRate when networking starts: 30 on the server and 60 on a client. On
 * a host both callbacks run, and whichever runs last decides the rate.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Utilities
{
    public class FrameRateManager : NetworkBehaviour
    {
        public const int clientFrameRate = 60;
        public const int serverFrameRate = 30;

        public override void OnStartServer()
        {
            Debug.Log("Setting server frame rate " + serverFrameRate);
            Application.targetFrameRate = serverFrameRate;
        }

        public override void OnStartClient()
        {
            Debug.Log("Setting client frame rate " + clientFrameRate);
            Application.targetFrameRate = clientFrameRate;
        }
    }
}
