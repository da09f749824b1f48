/*
 * Keeps a point total for each session id string in memory; Awake makes the latest instance the
 * shared one.
 */
using System.Collections.Generic;
using Assets.Scripts.Vallelio;
using Assets.Scripts.SessionPoints.Data;
using Assets.Scripts.Stats.Data;
using UnityEngine;

namespace Assets.Scripts.SessionPoints
{
    public class ServerSessionPointsManager : MonoBehaviour
    {
        public static ServerSessionPointsManager Instance { get; private set; }

        private Dictionary<string, int> points = new Dictionary<string, int>();

        private void Awake()
        {
            Instance = this;
        }

        public int GetPoints(string sessionId)
        {
            int sessionPoints;
            // An unknown id leaves sessionPoints at its default, so it reads as 0.
            points.TryGetValue(sessionId, out sessionPoints);
            return sessionPoints;
        }

        public void AddPoints(string sessionId, int amount)
        {
            // Negative amounts subtract with no lower bound, e.g. 3 + -5 stores -2.
            points[sessionId] = GetPoints(sessionId) + amount;
        }
    }
}
