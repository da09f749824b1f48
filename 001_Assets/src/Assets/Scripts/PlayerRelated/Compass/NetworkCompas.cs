/*
 * Shares the top player's position with clients. On the server, a single persistent instance sends
 * a TopPlayer message with that player's position and net id every updateInterval seconds. On a
 * pure client, Register hooks the message handler once the hot client starts. Incoming messages
 * steer the local player's CompasDisplay and record the id. Every clientUpdateInterval seconds,
 * CheckTopPlayer moves the TopPlayerDisplay marker onto the object with that id. While the server
 * is active, as on a host, only the sending side runs.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Compass {
    public class NetworkCompas : MonoBehaviour {
        [SerializeField] float updateInterval;
        [SerializeField] float minimumChange;
        [SerializeField] float clientUpdateInterval;
        [SerializeField] Assets.Scripts.Vallelio.HotNetworkManager networkManager;

        float nextUpdateTime;

        uint clientTopId;
        CompasDisplay clientDisplay;
        TopPlayerDisplay clientTopDisplay;

        public static NetworkCompas Instance { get; private set; }

        /// <summary>
        /// Later copies destroy their own object and stop, so the first instance stays as Instance
        /// across scene loads.
        /// </summary>
        void Awake() {
            if (Instance != null) {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(this);
        }

        void Start() {
            if (NetworkServer.active) {
                nextUpdateTime = Time.time + updateInterval;
            }
            else {
                // Non-server instances wait for the client to start before registering, because
                // Register uses networkManager.client.
                networkManager.OnHotStartClient += Register;
            }
        }

        public void Register() {
            networkManager.client.RegisterHandler((short) MsgGroup.TopPlayer, GetTopPlayerMsg);
            // The local player may spawn after registration, so its CompasDisplay is picked up
            // through this event.
            GameManager.OnNewLocalPlayer += NewLocalPlayer;
        }

        void NewLocalPlayer (GameObject player) {
            clientDisplay = player.GetComponentInChildren<CompasDisplay>();
        }

        void Update() {
            // The server check comes first, so a host never runs ClientUpdate.
            if (NetworkServer.active) {
                ServerUpdate();
            }
            else if (NetworkClient.active) {
                ClientUpdate();
            }
        }

        void ServerUpdate() {
            if (Time.time > nextUpdateTime) {
                UpdateCompas ();
                nextUpdateTime = Time.time + updateInterval;
            }
        }

        void ClientUpdate () {
            if (Time.time > nextUpdateTime) {
                CheckTopPlayer ();
                nextUpdateTime = Time.time + clientUpdateInterval;
            }
        }

        void UpdateCompas () {
            if (GameManager.Instance == null) return;


            GameObject topPlayer = GameManager.Instance.GetTopPlayerObject ();
            // Nothing is sent while there is no GameManager or no top player. The top player
            // object must carry a NetworkIdentity.
            if (topPlayer == null) return;

            Vector2 position = topPlayer.transform.position;
            var identity = topPlayer.GetComponent<NetworkIdentity>();
            uint netId = identity.netId.Value;

            TopPlayerMessage msg = new TopPlayerMessage(position, netId);
            NetworkServer.SendToAll((short) MsgGroup.TopPlayer, msg);
        }

        void GetTopPlayerMsg (NetworkMessage netMsg) {
            TopPlayerMessage msg = netMsg.ReadMessage<TopPlayerMessage>();

            if (clientDisplay != null) {
                clientDisplay.UpdateCompas(msg.Target, msg.TargetID);
            }

            // The id is kept even when no local CompasDisplay exists yet, so the marker can still
            // be placed.
            clientTopId = msg.TargetID;
        }

        void CheckTopPlayer() {
            TopPlayerDisplay display = GetTopDisplay(clientTopId);
            // Acts only when the marker target changes: the old marker is switched off before the
            // new one is switched on. If the id is not in the local scene, the old marker is
            // cleared and none is set until a later check finds the object.
            if (display != clientTopDisplay) {
                if (clientTopDisplay != null) {
                    clientTopDisplay.SetTopPlayer(false);
                }

                if (display != null) {
                    display.SetTopPlayer(true);
                }

                clientTopDisplay = display;
            }
        }

        TopPlayerDisplay GetTopDisplay(uint id) {
            NetworkIdentity identity;
            if (ClientScene.objects.TryGetValue(new NetworkInstanceId(id), out identity)) {
                return identity.gameObject.GetComponent<TopPlayerDisplay>();
            }

            return null;
        }
    }
}
