/*
 * Awards session points for kills. Awake subscribes to the OnKill event of the PlayerKillManager
 * on the same object, which must be present, and each kill adds the kill entry's points under
 * SessionId in the server-wide store that Points reads back.
 */
using Assets.Scripts.SessionPoints;
using Assets.Scripts.SessionPoints.Data;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Points
{

    public class PlayerPointsManager : MonoBehaviour
    {
        [SerializeField]
        private PointsRegistryEntry killEntry;

        public string SessionId { get; set; }

        public int Points
        {
            get { return ServerSessionPointsManager.Instance.GetPoints(SessionId); }
        }

        private void Awake()
        {
            GetComponent<PlayerKillManager>().OnKill += OnKill;
        }

        private void OnKill()
        {
            ServerSessionPointsManager.Instance.AddPoints(SessionId, killEntry.Points);
        }
    }
}
