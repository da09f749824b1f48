using UnityEngine;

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
	}
}
