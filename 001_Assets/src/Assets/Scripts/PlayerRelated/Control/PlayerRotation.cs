using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Control
{
	public class PlayerRotation : NetworkBehaviour
	{
		[SerializeField]
		private Transform body;

		[SerializeField]
		private Vector2 startingRotation;

		private Vector2 currentInput;

		private PlayerStats stats;

		private Transform target;
	}
}
