using Assets.Scripts.SessionPoints.Data;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Points
{

    public class PlayerPointsManager : MonoBehaviour
    {
        [SerializeField]
        private PointsRegistryEntry killEntry;
    }
}
