using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Control
{
	/// <summary>
	/// Represents the player's movement that players can control.
	/// This would be all of a player's movement on a normal top-down
	/// shooter but in the case of this game most if not all of the
	/// player's movement is not controlled by the player. This class
	/// manages only the player's movement that is controllable by input.
	/// </summary>
	public class PlayerMovement : NetworkBehaviour
	{
		[SerializeField]
		private Transform body; // The viewing body transform of player

		[SerializeField]
		private Transform direction; // The facing direction transform of player

		/// <summary>
		/// Actual move direction that body will be moving towards. May be different from the rotation of body
		/// if a slow turn speed is in use.
		/// </summary>
		public Vector2 MoveDirection { get; private set; }

		/// <summary>
		/// Last recorded Input for movement by this player. Used to maintain momentum
		/// when no key is pressed.
		/// </summary>
		public Vector2 CurrentInput { get; private set; }

		/// <summary>
		/// Bump event. Raised on clients when a bump is added to the player.
		/// </summary>
		public event Action<Vector2, bool> OnAddBump = delegate {};

		public event Action<Vector2> OnTeleport = delegate {};

		[SerializeField]
		private float bumpRecovery = 1f;

		public float BumpRecovery { get { return bumpRecovery; } }

		public float SpeedLerp { get { return speedLerp; } }

		[SerializeField]
		private float speedLerp;

		Vector2 bump; // The total bump vector that has yet to be subtracted
		PlayerStats stats;

		PositionBuffer position;

		Vector2 targetInput;

		/// <summary>
		/// Runs only on the server, so stats and the input subscription exist only there. GetSpeed
		/// and GetResultVelocity need stats and so must not be called on a pure client.
		/// </summary>
		public override void OnStartServer()
		{
			stats = GetComponent<PlayerStats>();
			GetComponent<NetworkPlayerInput>().OnInputReceived += InputReceived;
		}

		public override void OnStartClient()
		{
			base.OnStartClient();
			position = GetComponent<PositionBuffer>();
		}

		private void InputReceived(Vector2 input, uint id)
		{
			targetInput = input;
		}

		public void PortalJumpToPosition(Vector3 pos)
		{
			// The offset is taken as a Vector2, dropping z. Clients are sent the offset rather
			// than the target so each can shift its own copy by the same amount.
			Vector2 delta = pos - transform.position;
			transform.position += (Vector3)delta;
			RpcTeleport(delta);
			OnTeleport(delta);
		}

		[ClientRpc]
		private void RpcTeleport(Vector2 delta)
		{
			if (isLocalPlayer)
			{
				// The local player moves its predicted position instead of the transform. The
				// replace flag lets this second write in a frame pass PositionBuffer's
				// one-write-per-frame check.
				position.Buffer(position.CurrentBuffered + delta, true);
			}
			else
			{
				transform.position += (Vector3)delta;
			}
			OnTeleport(delta);
		}

		[ServerCallback]
		private void Update()
		{
			if (!NetworkServer.active)
			{
				return;
			}

			// Input eases toward the last received input at a rate of speedLerp per second. For
			// example, speedLerp 5 at 60 fps moves about 8% of the way each frame. With speedLerp
			// 0 the input never changes.
			CurrentInput = Vector2.Lerp(CurrentInput, targetInput, Time.deltaTime * speedLerp);
			MoveDirection = CurrentInput.normalized;
			transform.position += (Vector3)(GetResultVelocity() * Time.deltaTime);

			// The bump decays only after this frame's move, so a new bump takes full effect for
			// one frame.
			bump = Vector2.Lerp(bump, Vector2.zero, Time.deltaTime * bumpRecovery);
		}

		public void AddBump(Vector2 add, bool reset)
		{
			// A reset replaces any outstanding bump. Clients get the same add and reset values so
			// their copies stay in step.
			bump = reset ? add : bump + add;
			RpcAddBump(add, reset);
		}

		[ClientRpc]
		private void RpcAddBump(Vector2 add, bool reset)
		{
			OnAddBump(add, reset);
		}

		public float GetSpeed()
		{
			return stats.GetSpeed() * CurrentInput.magnitude;
		}

		public void KillVelocity()
		{
			// Scales the input down instead of zeroing it. targetInput is untouched, so motion
			// eases back up on the next frames.
			CurrentInput *= 0.001f;
		}

		public Vector2 GetResultVelocity()
		{
			// The input is counted twice, once inside GetSpeed and once here. For example, input
			// length 0.5 gives a quarter of full speed, not half.
			return GetSpeed() * CurrentInput + bump;
		}
	}
}
