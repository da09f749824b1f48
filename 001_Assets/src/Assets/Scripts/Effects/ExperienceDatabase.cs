using Assets.Scripts.Vallelio;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Experience
{
    /// <summary>
    /// Gets the player's experience points. Keeps track of how many the player has
    /// </summary>
    public class ExperienceDatabase : MonoBehaviour
    {
        /// <summary>
        /// The single instance of the database
        /// </summary>
        public static ExperienceDatabase Instance;

        /// <summary>
        /// The identifier used for saving and accessing from the player prefs database
        /// </summary>
        private string expUuidKey = "exp_uuid";

        public string ExpUuidKey
        {
            get
            {
                return expUuidKey;
            }
        }

        /// <summary>
        /// Overwrites the stored id with whatever arrives on message 62.
        /// </summary>
        private void SaveUuid(NetworkMessage netMsg)
        {
            var uuid = netMsg.ReadMessage<ExpUuidMessage>();
            PlayerPrefs.SetString(expUuidKey, uuid.Uuid);
        }

        private void OnHotStartClient()
        {
            HotNetworkManager.Instance.client.RegisterHandler(62, SaveUuid);
        }

        /// <summary>
        /// If it's the first time, make sure a uuid is generated
        /// </summary>
        private void Start()
        {
            // A later copy destroys itself, so only the first instance stays registered.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(this);

            if (!PlayerPrefs.HasKey(expUuidKey))
            {
                // An empty placeholder makes the key exist before the server sends an id.
                PlayerPrefs.SetString(expUuidKey, string.Empty);
            }

            // Message 62 is registered each time the manager raises its client-start event.
            HotNetworkManager.Instance.OnHotStartClient += OnHotStartClient;
        }
    }
}
