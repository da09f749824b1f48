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
    }
}
