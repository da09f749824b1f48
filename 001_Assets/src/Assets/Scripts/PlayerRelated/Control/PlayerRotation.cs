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

		public override void OnStartServer()
		{
			stats = GetComponent<PlayerStats>();
			// Used as the facing direction until the first nonzero input arrives.
			currentInput = startingRotation;
			GetComponent<NetworkPlayerInput>().OnInputReceived += InputReceived;
		}

		private void InputReceived(Vector2 input, uint id)
		{
			// Zero input keeps the last direction, so the body holds its heading.
			if (input != Vector2.zero)
				currentInput = input;
		}

		// Turns the body toward the input on the server; the weapons fire along it
		[ServerCallback]
		void Update()
		{
			if (!NetworkServer.active)
				return;

			// atan2 gives angle between x axis and vector
			float angle = (Mathf.Atan2(currentInput.y, currentInput.x) * Mathf.Rad2Deg) - 90f;
			// The -90 offset makes input (0,1) face 0°. The body turns along the shortest way, at
			// most RotateSpeed degrees per second.
			float newZ = Mathf.MoveTowardsAngle(body.eulerAngles.z, angle, Time.deltaTime * stats.RotateSpeed);
			body.eulerAngles = new Vector3(0, 0, newZ);
		}
	}
}
