/*
 * Both ends of the menu keep-alive. On the server, it registers a handler that forwards
 * keep-alives to KickAfkConnections. On a client, it sends one every keepAliveMessageInterval
 * seconds while the menu is active or the respawn menu blocks raycasts.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Vallelio
{
    public class MenuKeepAlive : NetworkBehaviour
    {

        /// <summary>
        /// The sender and the registered handler use this one constant, so the two sides match.
        /// </summary>
        private const short KeepAliveMsgType = 56;

        [SerializeField]
        private GameObject menu;

        [SerializeField]
        private CanvasGroup respawnMenu;

        [SerializeField]
        private float keepAliveMessageInterval = 1f;

        private float curInterval;

        private void Awake()
        {
            // The handler is registered only if the server is already active when Awake runs.
            if (NetworkServer.active)
                NetworkServer.RegisterHandler(KeepAliveMsgType, KeepAlive);
            else
                curInterval = 0f;
        }

        private void KeepAlive(NetworkMessage netMsg)
        {
            KickAfkConnections.Instance.KeepAlive(netMsg.conn);
        }

        [ClientCallback]
        private void Update ()
        {
            if (!NetworkClient.active)
                return;
            
            if (menu == null)
                return;

            if (!menu.activeInHierarchy && !respawnMenu.blocksRaycasts)
                return;

            // A countdown by frame time: with an interval of 1 at 60 fps, about 60 frames pass
            // between sends.
            curInterval -= Time.deltaTime;
            if (curInterval <= 0f)
            {
                var msg = new KeepAliveMessage();
                HotNetworkManager.Instance.client.Send(KeepAliveMsgType, msg);
                curInterval = keepAliveMessageInterval;
            }
        }

    }
}
