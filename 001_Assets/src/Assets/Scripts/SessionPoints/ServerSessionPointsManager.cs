using Assets.Scripts.Vallelio;
using Assets.Scripts.SessionPoints.Data;
using Assets.Scripts.Stats.Data;
using UnityEngine;

namespace Assets.Scripts.SessionPoints
{
    public class ServerSessionPointsManager : MonoBehaviour
    {
    }
}
