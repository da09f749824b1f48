/*
 * Holds one player's bookkeeping outside the scene object: its GameObject, name, connection id and
 * cached components. Setup fills the component references from m_Instance and pushes the stored
 * name into the network setup, so m_Instance and m_PlayerName must be assigned before Setup is
 * called. CompareTo orders by experience in descending order.
 */
using System;
using Assets.Scripts.Effects;
using Assets.Scripts.Weapons;
using UnityEngine;

namespace Assets.Scripts.PlayerRelated
{
    public class PlayerManager : IComparable<PlayerManager>
    {
        [HideInInspector]
        public GameObject m_Instance; //The instance of the player (The actual object).

        [HideInInspector]
        public string m_PlayerName;

        public int connectionId;
        public PlayerStats playerStats;
        public PlayerNetworkSetup m_Setup; //Reference to the player network setup script.
        public PlayerExperienceManager experienceManager;
        public PlayerSelfRankingHandler rankDisplay;
        public PlayerKillManager killManager;
        public PlayerColours playerColour;
        public GunManager gunManager;
        public Guid uuid;

        /// <summary>
        /// Every lookup is on m_Instance. A missing PlayerNetworkSetup makes the name assignment at
        /// the end fail.
        /// </summary>
        public void Setup()
        {
            playerStats = m_Instance.GetComponent<PlayerStats>();
            m_Setup = m_Instance.GetComponent<PlayerNetworkSetup>();
            experienceManager = m_Instance.GetComponent<PlayerExperienceManager>();
            killManager = m_Instance.GetComponent<PlayerKillManager>();
            rankDisplay = m_Instance.GetComponent<PlayerSelfRankingHandler>();
            playerColour = m_Instance.GetComponent<PlayerColours>();
            gunManager = m_Instance.GetComponent<GunManager>();
            m_Setup.PlayerName = m_PlayerName;
        }

        /// <summary>
        /// Score is the player's current experience; it needs Setup to have run so
        /// experienceManager is set.
        /// </summary>
        public int GetScore()
        {
            return experienceManager.GetCurrentExperience();
        }

        public void DisableControl()
        {
        }

        public void EnableControl()
        {
        }

        public string GetName()
        {
            return m_PlayerName;
        }

        /// <summary>
        /// Higher score sorts first. Comparing 50 with 30 returns -1, so a sort places 50 before
        /// 30; equal scores return 0.
        /// </summary>
        public int CompareTo(PlayerManager otherManager)
        {
            if (GetScore() > otherManager.GetScore()) return -1;
            if (GetScore() == otherManager.GetScore()) return 0;
            return 1;
        }
    }
}
