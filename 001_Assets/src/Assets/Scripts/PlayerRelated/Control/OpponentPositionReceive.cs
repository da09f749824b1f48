/*
 * Setup registers a client handler for OpponentPositionUpdate messages, and needs
 * NetworkManager.singleton.client to exist. Each message moves the client object with that network
 * id to its position and passes its angle to PlayerRotationReceive; an id with no object is
 * skipped.
 */
using Assets.Scripts.PlayerRelated.Control.Messages;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Control
{
	// Places the other players where the server says they are
	public class OpponentPositionReceive
	{
		public static void Setup()
		{
			NetworkManager.singleton.client.RegisterHandler((short)MsgGroup.OpponentPositionUpdate, Receive);
		}

		private static void Receive(NetworkMessage netMsg)
		{
			var msg = netMsg.ReadMessage<OpponentPositionUpdateMessage>();
			var player = ClientScene.FindLocalObject(new NetworkInstanceId(msg.NetID));
			if (player == null)
				return;

			player.transform.position = msg.Position;
			player.GetComponent<PlayerRotationReceive>().UpdateAngle(msg.Angle);
		}
	}
}
