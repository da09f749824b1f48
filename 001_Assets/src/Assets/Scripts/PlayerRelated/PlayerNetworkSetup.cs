using Assets.Scripts.Vallelio;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


namespace Assets.Scripts.PlayerRelated
{
    /// <summary>
    /// Per-player network setup: the local HUD on the owning client, the name label on every
    /// client, and removal from GameManager on destroy.
    /// </summary>
    public class PlayerNetworkSetup : NetworkBehaviour
    {
        /// <summary>
        /// Written on the server and synced to clients before OnStartClient, which reads it into
        /// the name label.
        /// </summary>
        [SyncVar]
        private string playerName;

        [SerializeField]
        private bool isAi;

        public string PlayerName
        {
            get { return playerName; }
            set { playerName = value; }
        }

#pragma warning disable 0414
        [SerializeField, Header("UI")]
        private Text m_NameText;
#pragma warning restore 0414

        public bool reward;

        [SerializeField]
        private GameObject nameCanvas;
        [SerializeField]
        private GameObject mouseIndicator;

        [Header("Body Extensions")]
        [SerializeField]
        private GameObject playerTrail;
        [SerializeField]
        private PlayerDamageIndicator damageIndicator;

        //Called when object initially spawns accross network
        void Start()
        {
            //Check if its the local player
            if (isLocalPlayer)
            {
                //Show hud and mouse indicator on locally controlled instance
                //This is accessed on each instance
                PlayerDeath.Instance.ShowGameHud();
                mouseIndicator.SetActive(true);
                
                nameCanvas.SetActive(true);

                //Reset the image effects back
                damageIndicator.Reset();

                //Set local player reference
                GameManager.SetLocalPlayer(gameObject);
            }
        }

        //Called when object spawns on client
        public override void OnStartClient()
        {
            base.OnStartClient();

            //Use vallelio name generator if ai controlled
            if (isAi)
            {
                // AI names are generated locally on each client and never written to playerName.
                m_NameText.text = HotNetworkManager.Instance.GenerateName();
            }
            else
            {
                // Concatenating with string.Empty turns a null name into an empty label.
                m_NameText.text = string.Empty + playerName;
            }
        }

        //Called when object spawns on server
        public override void OnStartServer()
        {
            // The null check lets prefabs without a trail spawn on the server.
            if(playerTrail != null)
            {
                playerTrail.SetActive(false);
            }
        }

        //Called when character gets destroyed
        //Server must be destroying it
        public override void OnNetworkDestroy()
        {
            GameManager.Instance.RemovePlayer(gameObject);
        }

        [ServerCallback]
        void OnDestroy()
        {
            //Can remove player immediately, it will get removed anyway on OnNetworkDestroy() Above
            if (!NetworkServer.active) return;

            // On a host, RemovePlayer can run for the same object both here and in
            // OnNetworkDestroy.
            GameManager.Instance.RemovePlayer(gameObject);
        }

    }
}
