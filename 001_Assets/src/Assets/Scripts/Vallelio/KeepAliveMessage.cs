/*
 * Empty network message whose arrival alone serves as a keep-alive signal.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Vallelio
{
    public class KeepAliveMessage : MessageBase
    {

    }
}
