/*
 * Keeps one player's leaderboard stats in SyncVars and shows the local player's own copy on the
 * scene's LeaderboardDisplay each frame. Because these are SyncVars, only values written on the
 * server reach every client copy. Update relies on the display reference that Start resolves.
 */
using Assets.Scripts.SceneElements;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated
{
    public class PlayerSelfRankingHandler : NetworkBehaviour
    {

        public float Percent
        {
            get { return percent; }
            set { percent = value; }
        }

        public int Rank
        {
            get { return rank; }
            set { rank = value; }
        }

        public int Kills
        {
            get { return kills; }
            set { kills = value; }
        }
        public string Name
        {
            get { return nameStr; }
            set { nameStr = value; }
        }
        public string WeaponName
        {
            get { return weaponName; }
            set { weaponName = value; }
        }
        public Color PlayerColor
        {
            get { return playerColor; }
            set { playerColor = value; }
        }

        //Game object
        [SerializeField]
        private SceneElementReference leaderBoard;

        //Script reference
        LeaderboardDisplay leaderScriptRef;

        //Variables
        [SyncVar]
        private int rank = 1;

        /// <summary>
        /// Rank starts at 1 and kills at 0, so a freshly spawned player shows as first with no
        /// kills until the server writes real values.
        /// </summary>
        [SyncVar]
        private int kills = 0;

        [SyncVar]
        private string nameStr = string.Empty;

        [SyncVar]
        private string weaponName = string.Empty;

        [SyncVar]
        private Color playerColor;

        [SyncVar]
        private float percent;


        void Start()
        {
            //if this is a networked game instance
            if (NetworkClient.active)
            {
                // This is resolved only when a client is active. On a dedicated server it stays
                // null, which is harmless because non-local instances return in Update before
                // using it.
                leaderScriptRef = SceneElements.SceneElements.Get(leaderBoard).GetComponent<LeaderboardDisplay>();
            }
        }

        /// <summary>
        /// This runs on every instance, but only the copy owned by this client forwards its stats,
        /// so the self-rank panel shows this player alone.
        /// </summary>
        void Update()
        {
            //Only show the local player's stat
            //Server can see everything - eyes of god
            if (!isLocalPlayer) return;

            //Pass local player's information to local display
            leaderScriptRef.DisplaySelfRank(nameStr, rank, kills, weaponName, playerColor, percent);
        }
    }
}
