using Assets.Scripts.PlayerRelated.Control.Messages;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Control
{
	/// <summary>
	/// Class that actually handles how the player's position is received by the server.
	/// </summary>
	public class PlayerPositionSend : MonoBehaviour
	{
		[SerializeField]
		private Transform body;

		[SerializeField]
		private PlayerPositionReceive receiver;

		[SerializeField]
		private NetworkPlayerInput input;

		[SerializeField]
		private float minimumTimeBetweenSend;

		private PlayerMovement movement;

		// The latest input id received and when
		private uint latestId;

		private float latestIdTime;

		private float lastOwnerSend;

		private float nextOpponentSend;

		private void Start()
		{
			// Server only.
			if (!NetworkServer.active)
			{
				enabled = false;
				return;
			}
			movement = GetComponent<PlayerMovement>();
			input.OnInputReceived += InputReceived;
		}

		/// <summary>
		/// Answers each input with the position it starts from
		/// </summary>
		private void InputReceived(Vector2 direction, uint id)
		{
			latestId = id;
			latestIdTime = Time.time;
			// Pushes back the next continue message, since the owner is answered right away.
			lastOwnerSend = Time.time;
			// Replies with the server position at the moment the input arrives, tagged with the
			// input's id (message 58).
			receiver.connectionToClient.Send(58, new PlayerUpdatePositionMessage(transform.position, id));
		}

		private void Update()
		{
			// Nothing to continue before the first input
			if (latestId > 0 && Time.time >= lastOwnerSend + minimumTimeBetweenSend)
			{
				lastOwnerSend = Time.time;
				// Sends the time elapsed since the latest input so the client can place this
				// position relative to that input.
				receiver.connectionToClient.Send(59, new PlayerContinueMotionMessage(transform.position, latestId, Time.time - latestIdTime));
			}

			if (Time.time < nextOpponentSend)
				return;

			// Opponents are throttled with the same interval.
			nextOpponentSend = Time.time + minimumTimeBetweenSend;
			var msg = new OpponentPositionUpdateMessage(movement.GetSpeed(), transform.position, receiver.netId.Value, body.eulerAngles.z);
			foreach (var conn in NetworkServer.connections)
			{
				// Skips empty slots, connections that are not ready, and the owner, who gets its
				// own messages.
				if (conn != null && conn.isReady && conn != receiver.connectionToClient)
					conn.Send((short)MsgGroup.OpponentPositionUpdate, msg);
			}
		}
	}
}
