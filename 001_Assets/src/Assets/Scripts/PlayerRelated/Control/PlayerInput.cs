using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Control
{
	// Reads the local player's pointer (mouse or touch) as a direction from the player on screen
	public class PlayerInput : MonoBehaviour
	{
		// The distance in world units from the player at which the input is full
		[SerializeField]
		private float fullInputDistance;

		[SerializeField]
		private GunManager gunManager;

		private bool frozen;

		public Vector2 CurrentDirection { get; private set; }

		public Vector2 CurrentAimDirection { get; private set; }

		public void SetFreeze(bool freeze)
		{
			frozen = freeze;
		}

		void Update()
		{
			if (!GetComponent<NetworkIdentity>().isLocalPlayer)
				return;

			if (frozen)
			{
				CurrentDirection = Vector2.zero;
			}
			else
			{
				Vector2 offset = Camera.main.ScreenToWorldPoint(Input.mousePosition) - transform.position;
				CurrentDirection = Vector2.ClampMagnitude(offset / fullInputDistance, 1f);
			}
			CurrentAimDirection = CurrentDirection;

			// On mobile the fire button's ButtonHoldHandler fires
			if (Application.isMobilePlatform)
				return;

			if (Input.GetMouseButtonDown(0))
				gunManager.FireButtonHeld();
			if (Input.GetMouseButtonUp(0))
				gunManager.FireButtonLetGo();
		}
	}
}
