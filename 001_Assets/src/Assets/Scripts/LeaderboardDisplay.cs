/*
 * Drives a leaderboard built from this object's child rows, each carrying a PlayerStatus. Start
 * caches the rows in child order and hides them. Every frame, Update fetches the top-player list
 * from GameManager, writes it into the top rows and hides rows past the list's end. The last child
 * is a spare row that DisplaySelfRank and DisplayPlayerRank use for a player whose rank falls
 * below the top rows. DisplayPanel rewrites the top rows without glow each frame, so a highlight
 * placed on those rows by the two Display methods can be cleared on the next Update.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts {
    public class LeaderboardDisplay : MonoBehaviour {
        /// <summary>
        /// Cached in Start and looked up again in Update until GameManager reports an instance.
        /// </summary>
        private GameManager gameManager;

        [SerializeField]
        private GameObject leaderPanel;

        /// <summary>
        /// Number of rows DisplayPanel treats as in use when hiding unused ones. It must not exceed
        /// the child count, since rows up to maxDisplayed - 1 are indexed. DisplaySelfRank also
        /// compares the list length against it to detect a full board.
        /// </summary>
        [SerializeField]
        private int maxDisplayed = 5;

        /// <summary>
        /// One less than the child count: the top rows, with the last child kept as the spare row.
        /// With 5 children this is 4, so rows 0-3 show ranks 1-4 and row 4 is spare.
        /// </summary>
        private int numberOfRanksToDisplay;
        private PlayerStatus[] playerStatusComponents;

        // Use this for initialization
        private void Start() {
            gameManager = GameManager.GetInstance();
            numberOfRanksToDisplay = transform.childCount - 1;
            playerStatusComponents = new PlayerStatus[numberOfRanksToDisplay + 1];
            int childID = 0;
            // Rows are stored in transform child order, so the hierarchy order decides which row
            // shows which rank. Each child must have a PlayerStatus, because Hide is called on it
            // directly.
            foreach (Transform child in transform) {
                PlayerStatus status = child.GetComponent<PlayerStatus>();
                playerStatusComponents[childID] = status;
                status.Hide();
                status.HideArrow();
                childID++;
            }
        }

        // Update is called once per frame
        private void Update() {
            // GameManager may not exist yet when Start runs, so the lookup is repeated each frame
            // until it succeeds.
            if (gameManager == null)
            {
                this.gameManager = GameManager.GetInstance();
            }
            if (this.gameManager != null)
            {
                this.DisplayPanel();
            }
        }

        private void DisplayPanel() {
            int rank = 0;
            List<GameManager.topPlayerData> ranks = gameManager.GetTopPlayersData();

            // Entries beyond the top rows are skipped, so a longer list never reaches the spare
            // row here. The rank written for each row is i + 1.
            for (int i = 0; i < ranks.Count; i++) {
                if (i < numberOfRanksToDisplay) {
                    rank++;
                    setPlayerStatus(playerStatusComponents[i], rank, ranks[i].playerName, ranks[i].numKills, ranks[i].playerColour, ranks[i].percentDone, ranks[i].weaponName);
                }

            }

            // Clears rows left over from an earlier, longer list. Example: maxDisplayed 5 with 2
            // entries hides rows 2, 3 and 4.
            if (ranks.Count < maxDisplayed) {
                for (int i = ranks.Count; i < maxDisplayed; i++) {
                    playerStatusComponents[i].Hide();
                    playerStatusComponents[i].HideArrow();
                }
            }
        }

        public void DisplaySelfRank(string _name, int _rank, int _kills, string _weaponName, Color _playerColor, float _percent) {
            List<GameManager.topPlayerData> ranks = gameManager.GetTopPlayersData();
            // A full list means the player may sit below the top rows. With 4 top rows, rank 7
            // fills the spare row with glow. Rank 2 fills row 1 with glow, and the spare row,
            // first written without glow, is hidden again.
            if (ranks.Count == maxDisplayed) {
                int index = _rank - 1;
                bool within = _rank < (numberOfRanksToDisplay + 1);
                bool visible = (!within);

                setPlayerStatus(playerStatusComponents[numberOfRanksToDisplay], _rank, _name, _kills, _playerColor, _percent, _weaponName, visible);

                if (within) {
                    setPlayerStatus(playerStatusComponents[index], _rank, _name, _kills, _playerColor, _percent, _weaponName, true);
                    playerStatusComponents[numberOfRanksToDisplay].Hide();
                    playerStatusComponents[numberOfRanksToDisplay].HideArrow();
                }
            } else {
                // With a shorter list, ranks past the top rows are clamped onto the spare row and
                // lower ranks go to row rank - 1. The spare row is then hidden in every case.
                int index = _rank - 1;
                if (_rank > numberOfRanksToDisplay) {
                    index = numberOfRanksToDisplay;
                }
                setPlayerStatus(playerStatusComponents[index], _rank, _name, _kills, _playerColor, _percent, _weaponName, true);
                playerStatusComponents[numberOfRanksToDisplay].Hide();
                playerStatusComponents[numberOfRanksToDisplay].HideArrow();
            }
        }

        /// <summary>
        /// Uses the same placement as the short-list branch of DisplaySelfRank, always with glow,
        /// but leaves the spare row as it is. Ranks are expected from 1 upward, since 0 would index
        /// -1.
        /// </summary>
        public void DisplayPlayerRank(string _name, int _rank, int _kills, string _weaponName, Color _playerColor, float _percent) {
            int index = _rank - 1;
            if (_rank > numberOfRanksToDisplay) {
                index = numberOfRanksToDisplay;
            }
            setPlayerStatus(playerStatusComponents[index], _rank, _name, _kills, _playerColor, _percent, _weaponName, true);
        }

        /// <summary>
        /// Null rows are ignored. The name line is " #" + rank + five spaces + name, so rank 3
        /// starts " #3     ". Kills read "1 KILL " or, for any other count including 0, "N KILLS ".
        /// The colour tints the weapon fill, and the glow appears in that colour only when self is
        /// true.
        /// </summary>
        private void setPlayerStatus(PlayerStatus playerGameStatus, int playerRank, string playerName, int numKills, Color playerColor, float progress, string weaponName, bool self = false) {
            if (playerGameStatus == null) return;

            playerGameStatus.Show();
            playerGameStatus.PlayerName.text = " #" + playerRank + "     " + playerName;
            playerGameStatus.WeaponName.text = weaponName;
            playerGameStatus.setProgress(progress);
            playerGameStatus.weaponFillImg.color = playerColor;
            playerGameStatus.NumKills.text = numKills + (numKills == 1 ? " KILL " : " KILLS ");
            if (self)
            {
                playerGameStatus.showGlow(playerColor);
            }
            else
            {
                playerGameStatus.hideGlow();
            }
        }
    }
}
