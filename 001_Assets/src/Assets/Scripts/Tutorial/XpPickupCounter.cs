/*
 * Counts experience pickups from a fixed set of spawn points and updates a text with the count. It
 * raises OnCollectedXp on every pickup and OnAllCollected when the count reaches the number of
 * spawn points.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Assets.Scripts.Experience;
using UnityEngine.Events;

namespace Assets.Scripts.Tutorial
{
    public class XpPickupCounter : MonoBehaviour
    {
        public UnityEvent OnAllCollected;
        public event Action OnCollectedXp;

        [SerializeField]
        Text text;
        [SerializeField]
        string collectMessage;
        [SerializeField]
        XpSpawnPoint[] xpSpawns;

        int collected;

        void Awake()
        {
            foreach (XpSpawnPoint spawn in xpSpawns)
            {
                spawn.OnSpawn += xp => xp.GetComponent<ExperienceScript>().OnCollected += Collected;
            }
        }

        void Collected(GameObject player)
        {
            collected++;
            // collectMessage gets the count as {0} and the total as {1}. With three spawns, the
            // second pickup gives 2 and 3.
            text.text = string.Format(collectMessage, collected, xpSpawns.Length);
            if (OnCollectedXp != null)
            {
                OnCollectedXp();
            }
            // Uses equality, so extra pickups after the total do not raise OnAllCollected again.
            if (collected == xpSpawns.Length)
            {
                OnAllCollected.Invoke();
            }
        }
    }
}
