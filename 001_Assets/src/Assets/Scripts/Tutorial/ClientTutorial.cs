/*
 * Spawns the client-side tutorial when the server asks for it. On each client connect, a handler
 * for message type 63 is registered on the network client. That handler reads a position,
 * instantiates the game manager's tutorial prefab there and stores it in the static Tutorial.
 * TutorialPlayerController reads that value in its Awake.
 */
using Assets.Scripts.Vallelio;
using Assets.Scripts.PlayerRelated.Control;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Tutorial
{
    public class ClientTutorial : MonoBehaviour
    {
        public const short SpawnTutorialMsgType = 63;

        /// <summary>
        /// Holds the last spawned instance and is replaced on every spawn message.
        /// </summary>
        public static TutorialScript Tutorial { get; private set; }

        private void SpawnTutorial(NetworkMessage netMsg)
        {
            Vector3Message vector = netMsg.ReadMessage<Vector3Message>();
            Tutorial = Instantiate(GameManager.Instance.TutPrefab, vector.Vector, Quaternion.identity)
                .GetComponent<TutorialScript>();
        }

        private void Register(NetworkConnection conn)
        {
            // Returns without registering if no client exists yet, for example on a server that
            // has no local client.
            if (HotNetworkManager.Instance.client == null)
            {
                return;
            }
            HotNetworkManager.Instance.client.RegisterHandler(SpawnTutorialMsgType, SpawnTutorial);
        }

        /// <summary>
        /// The subscription lasts only while this component is enabled, so connects that happen
        /// while it is disabled register no handler.
        /// </summary>
        private void OnEnable()
        {
            HotNetworkManager.Instance.OnClientConnectEvent += Register;
        }

        private void OnDisable()
        {
            HotNetworkManager.Instance.OnClientConnectEvent -= Register;
        }
    }
}
