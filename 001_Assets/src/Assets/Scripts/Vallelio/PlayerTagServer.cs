/*
 * Answers tag requests by replying to the sender's connection: one particular name gets two tags,
 * and any other name gets a single default tag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Vallelio;

public class PlayerTagServer : MonoBehaviour
{

    private const short PlayerTagMsgType = 51;

    private void Reply(NetworkMessage netMsg)
    {
        if (!NetworkServer.active) return;
        var msg = netMsg.ReadMessage<PlayerTagMessage>();
        var tags = new List<string>();
        // Lowercasing the requested name means case differences do not change which branch is
        // taken.
        if (msg.PlayerName.ToLower() == "riley")
        {
            tags.Add("Developer");
            tags.Add("DoubleJump");
        } else
        {
            tags.Add("Rando");
        }
        var toSend = new PlayerTagMessage(tags);
        netMsg.conn.Send(PlayerTagMsgType, toSend);
    }

    private void Start()
    {
        NetworkServer.RegisterHandler(PlayerTagMsgType, Reply);
    }

}
