using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Control
{
	/// <summary>
	/// This class is meant for client-side player cosmetic rotation.
	/// Why is the rotation handled here and not somewhere else?
	/// </summary>
	public class PlayerRotationClient : MonoBehaviour
	{
		[SerializeField]
		private PlayerStats stats;

		[SerializeField]
		private Transform body;

		[SerializeField]
		private PlayerInput input;

		/// <summary>
		/// Client-side only update
		/// </summary>
		void Update()
		{
			// Cosmetic prediction for the local player only.
			if (!GetComponent<NetworkIdentity>().isLocalPlayer)
				return;

			Vector2 input = this.input.CurrentDirection;

			// atan2 gives angle between x axis and vector
			float angle = (Mathf.Atan2(input.y, input.x) * Mathf.Rad2Deg) - 90f;
			// Same formula as the server's PlayerRotation, so the predicted heading tracks the
			// server.
			float newZ = Mathf.MoveTowardsAngle(body.eulerAngles.z, angle, Time.deltaTime * stats.RotateSpeed);
			body.eulerAngles = new Vector3(0, 0, newZ);
		}
	}
}
