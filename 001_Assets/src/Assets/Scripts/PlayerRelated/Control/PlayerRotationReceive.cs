using Assets.Scripts.Developer;
using UnityEngine;

#if !NO_UNET
using UnityEngine.Networking;

#endif

namespace Assets.Scripts.PlayerRelated.Control
{
	/// <summary>
	/// Handles receiving the players rotation and determining smooth visual rotation for all non server players.
	/// </summary>
	public class PlayerRotationReceive : NetworkBehaviour
	{
		[SerializeField]
		private PlayerStats stats;

		[SerializeField]
		private Transform body;

		private float currentTarget;

		public override void OnStartClient()
		{
			currentTarget = body.eulerAngles.z;
		}

		public void UpdateAngle(float angle)
		{
			if (isLocalPlayer)
				return;

			currentTarget = angle;
		}

		[ClientCallback]
		void Update()
		{
			if (!NetworkClient.active)
				return;

			if (isLocalPlayer)
				return;

			// Rotation Correction
			float oldZ = body.eulerAngles.z;
			float newZ = Mathf.MoveTowardsAngle(oldZ, currentTarget, Time.deltaTime * stats.RotateSpeed);
			body.eulerAngles = new Vector3(0, 0, newZ);
		}
	}
}
