/*
 * Holds inspector settings only: an overflow count, a management server reference and a ping
 * interval that defaults to five seconds.
 */
using Assets.Scripts.Developer;
using Assets.Scripts.Vallelio;
using UnityEngine;
using UnityEngine.Networking;

public class ObvitecServer : MonoBehaviour
{

    [SerializeField]
    private int overflow;

    [SerializeField]
    private ManagementServer management;

    [SerializeField]
    private float pingInterval = 5f;

}
