using Assets.Scripts.Developer.RequestProcessors;
using UnityEngine;

namespace Assets.Scripts.Developer
{
    public class ManagementServer : MonoBehaviour
    {
        [SerializeField] private int gamePortDelta;
        [SerializeField] private string username;
        [SerializeField] private float timeBetweenAttempts;
    }
}
