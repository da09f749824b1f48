using Assets.Scripts.Vallelio;
using Assets.Scripts.SessionPoints.Data;
using Assets.Scripts.Stats.Data;
using Callbacks;
using UnityEngine;

namespace Assets.Scripts.SessionPoints
{
    public class ServerSessionPointsManager : MonoBehaviour
    {
    }
}
