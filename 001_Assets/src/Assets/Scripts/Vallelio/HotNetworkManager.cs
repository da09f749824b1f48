/*
 * Extends the networking library's manager to raise C# events around client and server connection
 * changes, and builds each joining player's name, position and rotation before handing them to
 * GameManager.AddPlayer. A name comes from the join message, or, when that is blank, from a random
 * "A/An adjective noun" name cached per connection. Spawn points are random inside a circle sized
 * by the wall boundary. Each new server connection first receives a version-check message. The
 * events start as empty lambdas, so they can be invoked without null checks.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.PlayerRelated.Control;
using Assets.Scripts.SceneElements;
using Assets.Scripts.World;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Vallelio
{
    public class HotNetworkManager : NetworkManager
    {

        [SerializeField]
        private float inset = 10f;

        [SerializeField]
        private string[] adjectives;
        [SerializeField]
        private string[] nouns;

        [SerializeField]
        private int maxNameLength;

        [SerializeField]
        private SceneElementReference walls;

        /// <summary>
        /// Casts the library singleton, so this is only valid while the active NetworkManager is
        /// this type.
        /// </summary>
        public static HotNetworkManager Instance
        {
            get { return (HotNetworkManager)singleton; }
        }

        private WallBoundaries boundary;

        private Dictionary<NetworkConnection, string> generatedNames;

        public event Action OnClientDisconnectEvent = () => { };
        public event Action<NetworkConnection> OnServerDisconnectEvent = (c) => { };
        public event Action OnClientErrorEvent = () => { };
        public event Action<NetworkConnection> OnClientConnectEvent = (c) => { };
        public event Action OnHotStartClient = () => { };
        public event Action OnHotStartServer = () => { };
        public event Action<GameObject> OnServerAddedPlayerEvent = (a) => { };
        public event Action<NetworkConnection> OnServerAddingPlayerEvent = (a) => { };

        private void Start()
        {
            OnHotStartClient += OpponentPositionReceive.Setup;
            // generatedNames exists only after Start, so OnServerAddPlayer depends on Start having
            // run first.
            generatedNames = new Dictionary<NetworkConnection, string>();
        }

        public static int GetNumPlayers()
        {
            return Instance.numPlayers;
        }

        public override void OnClientError(NetworkConnection conn, int errorCode)
        {
            base.OnClientError(conn, errorCode);
            OnClientErrorEvent.Invoke();
        }

        public override void OnClientDisconnect(NetworkConnection conn)
        {
            base.OnClientDisconnect(conn);
            OnClientDisconnectEvent.Invoke();
        }

        public override void OnServerDisconnect(NetworkConnection conn)
        {
            // Unlike the other overrides, the event fires before the base call, so handlers see
            // the connection before the base disconnect handling runs.
            OnServerDisconnectEvent.Invoke(conn);
            base.OnServerDisconnect(conn);
        }

        public void SoftCancelClientConnect()
        {
            // Disconnects, shuts down and drops the client, then clears client-side objects;
            // afterwards client is null, so code reading Instance.client must wait until a new
            // client starts.
            client.Disconnect();
            client.Shutdown();
            client = null;
            ClientScene.DestroyAllClientObjects();
        }

        public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader reader)
        {

            PlayerJoinMessage msg;

            try
            {
                // A message that fails to parse falls back to a default join: empty name, empty
                // Guid, no reward, empty session and purchase, and the tutorial marked done.
                msg = reader.ReadMessage<PlayerJoinMessage>();
            }
            catch (Exception ex)
            {
                Debug.LogError("Error interpreting player config");
                Debug.LogException(ex);
                msg = new PlayerJoinMessage(string.Empty, Guid.Empty, false, string.Empty, string.Empty, true);
            }

            var playerName = msg.PlayerName;

            // A blank or whitespace-only name, such as "  ", trims to empty and is replaced by
            // this connection's generated name.
            if (playerName == null || playerName.Trim() == string.Empty)
                playerName = GetNameForConn(conn);

            // With maxNameLength 12, "Supercalifragilistic" becomes "Supercalifra".
            if (playerName.Length > maxNameLength)
                playerName = playerName.Substring(0, maxNameLength);

            OnServerAddingPlayerEvent.Invoke(conn);
            // The library's start transform supplies only the rotation, or identity when there is
            // none; the position itself comes from GetStartingPosition.
            var startPos = GetStartPosition();
            var position = GetStartingPosition();
            Quaternion rotation = startPos == null ? Quaternion.identity : startPos.rotation;
            GameManager.AddPlayer(new AddPlayerData
            {
                Connection = conn,
                PlayerPrefab = playerPrefab,
                StartPosition = position,
                StartRotation = rotation,
                Name = playerName,
                Msg = msg,
                ControllerId = playerControllerId
            });

        }

        public void RaiseOnServerAddedPlayerEvent(GameObject player)
        {
            OnServerAddedPlayerEvent.Invoke(player);
        }

        public string GenerateName()
        {
            var vowelStarts = new List<string>() { "A", "E", "I", "O", "U" };
            // The integer overload of Random.Range excludes its upper bound, so each index falls
            // inside the array.
            var adj = adjectives[UnityEngine.Random.Range(0, adjectives.Length)];
            var noun = nouns[UnityEngine.Random.Range(0, nouns.Length)];
            // The vowel check is case-sensitive: "Angry" with "Bear" gives "An Angry Bear", while
            // "Brave" gives "A Brave Bear".
            var ret = (vowelStarts.Contains(adj[0] + string.Empty) ? "An " : "A ") + adj + " " + noun;
            return ret;
        }

        private string GetNameForConn(NetworkConnection connection)
        {
            string generatedName;
            // Caching means repeated blank-name joins on the same connection get the same name.
            if (generatedNames.TryGetValue(connection, out generatedName))
            {
                return generatedName;
            }
            var newGeneratedName = GenerateName();
            generatedNames[connection] = newGeneratedName;
            return newGeneratedName;
        }

        private Vector3 GetStartingPosition()
        {
            // The boundary is looked up lazily; if walls has no WallBoundaries, the lookup repeats
            // on each call and the radius stays at 60.
            if (boundary == null)
                boundary = walls.Get().GetComponent<WallBoundaries>();

            float max = 60f;
            if (boundary != null)
                max = (boundary.YMax - inset);
            // insideUnitCircle is a Vector2, so the spawn point has z of 0; with YMax 50 and inset
            // 10 it lies within radius 40 of the origin.
            Vector3 spawnPos = UnityEngine.Random.insideUnitCircle * max;
            return spawnPos;
        }

        private void OnDestroy()
        {
        }

        public override void OnClientConnect(NetworkConnection conn)
        {
            base.OnClientConnect(conn);
            OnClientConnectEvent.Invoke(conn);
        }

        public override void OnServerConnect(NetworkConnection conn)
        {
            base.OnServerConnect(conn);
            // System.Version parses Application.version, so the version string must have a form
            // such as "1.2.3", or this constructor throws.
            conn.Send((short) MsgGroup.VersionCheck, new VersionMessage(new Version(Application.version)));
            // The server side raises the same OnClientConnectEvent, so its handlers run both when
            // a client connects and when the server accepts a connection.
            OnClientConnectEvent.Invoke(conn);
        }

        public override void OnStartClient(NetworkClient client)
        {
            base.OnStartClient(client);

            // Raised after the base setup, so handlers such as OpponentPositionReceive.Setup run
            // with the client already started.
            OnHotStartClient();
        }

        public override void OnStartServer()
        {
            base.OnStartServer();

            OnHotStartServer();
        }
    }
}
