using Assets.Scripts.PlayerRelated.Control.Messages;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Control
{
	/// <summary>
	/// This class is responsible for the client knowing their position.
	/// They won't assume this on their own !
	/// </summary>
	[RequireComponent(typeof(PlayerMovement))]
	public class PlayerPositionReceive : NetworkBehaviour
	{
		#region Fields

		[SerializeField]
		private Transform body;

		#region Correction Fields

		[SerializeField]
		private float correctionTimeFactor = 3f;

		#endregion

		[SerializeField]
		private Transform directionTransform;

		[SerializeField]
		private PlayerInput playerInput;

		[SerializeField]
		private NetworkPlayerInput networkInput;

		[SerializeField]
		private PlayerStats stats;

		[SerializeField]
		private MovementInputHistory history;

		[SerializeField]
		private PositionBuffer position;

		private PlayerMovement movement;

		/// <summary>
		/// Transient data 2.0
		/// Normal updates: NONE
		/// Single Frame: Jump Vector
		/// Area of Effect: Bump Vector
		/// </summary>
		private Vector2 bump;

		/// <summary>
		/// The current location the client should be able to confidently assume
		/// </summary>
		private Vector2 correctionTarget;

		private Vector2 remainingCorrection;

		private float correctionTime;

		// The latest process id received
		private uint latestReceived;

		// The current input that is being forward predicted without validation
		private MovementInput currentInput;

		#endregion

		#region Methods

		private void Start()
		{
			// Runs only on a pure client for its own player. The host and remote player copies are
			// disabled.
			if (NetworkServer.active || !isLocalPlayer)
				enabled = false;
		}

		public override void OnStartLocalPlayer()
		{
			base.OnStartLocalPlayer();

			// Message ids 58 and 59 must match the ids PlayerPositionSend sends.
			NetworkManager.singleton.client.RegisterHandler(58, UpdatePosition);
			NetworkManager.singleton.client.RegisterHandler(59, ContinueMotion);

			history.OnInput += Input;

			movement = GetComponent<PlayerMovement>();
			movement.OnAddBump += AddBump;

			// A correction is spread over correctionTimeFactor send intervals. For example, a 0.1
			// s interval with factor 3 gives 0.3 s.
			correctionTime = networkInput.SendInterval * correctionTimeFactor;
		}

		private void AddBump(Vector2 add, bool reset)
		{
			bump = reset ? add : bump + add;
		}

		private void Input(MovementInput input)
		{
			// Only inputs marked as sent are forward predicted.
			if (input.sent) currentInput = input;
		}

		public void ContinueMotion(NetworkMessage netMsg)
		{
			var msg = netMsg.ReadMessage<PlayerContinueMotionMessage>();
			float receivedTime = history.GetMove(msg.ID).time;
			// This is the moment, on the client's clock, that the server position describes: the
			// input's time plus the server time elapsed since it.
			float moveTime = receivedTime + msg.TimeSinceID;

			var inputs = history.GetToLatest(msg.ID);
			var estimation = new MovementInput();
			var found = false;
			for (int i = 0; i < inputs.Length; i++)
			{
				// Takes the first recorded input later than that moment, or the latest input when
				// none is later.
				if (inputs[i].time > moveTime)
				{
					estimation = inputs[i];
					found = true;
					break;
				}
			}

			if (!found)
				estimation = history.Latest;

			var timeFromEst = moveTime - estimation.time;

			UpdatePosition(msg.Position, estimation.id, timeFromEst);
		}

		/// <summary>
		/// Used by the server to update the client
		/// </summary>
		private void UpdatePosition(NetworkMessage netMsg)
		{
			var msg = netMsg.ReadMessage<PlayerUpdatePositionMessage>();
			UpdatePosition(msg.Position, msg.ID, 0);
		}

		private void UpdatePosition(Vector2 newPosition, uint id, float timeSinceID)
		{
			// Ignore unassigned predictions
			if (id <= 0)
				return;

			// Older ids are dropped. An equal id is processed again, because continue messages
			// repeat the same id.
			if (id < latestReceived)
				return;

			latestReceived = id;

			var inputsToRecalculate = history.GetToLatest(id);

			// Account for all the history moevement that has occured since this id
			for (int i = 0; i < inputsToRecalculate.Length - 1; i++)
			{
				// Replays each input for the time until the next one. The last input has no
				// successor and is handled by the step after the loop.
				float deltaTime = inputsToRecalculate[i + 1].time - inputsToRecalculate[i].time;
				Vector3 displacement = inputsToRecalculate[i].inputVector * deltaTime * stats.GetSpeed();
				newPosition += (Vector2)displacement;
			}

			// Account for movement since last input
			var deltaCurrentTime = Time.time - history.Latest.time - timeSinceID;
			Vector2 movementSinceLatest = currentInput.inputVector * stats.GetSpeed() * deltaCurrentTime;

			newPosition += movementSinceLatest;

			// Calculate the difference from here and the predicted position, then add that to the corrections
			correctionTarget = newPosition - position.CurrentBuffered;

			// The gap to the current prediction is applied gradually by Update, not snapped. A
			// newer update replaces any unfinished correction.
			remainingCorrection = correctionTarget;
		}

		[ClientCallback]
		private void Update()
		{
			if (!NetworkClient.active)
				return;

			Vector2 newPosition = position.CurrentBuffered;

			// Forward prediction
			newPosition += currentInput.inputVector * stats.GetSpeed() * Time.deltaTime;

			// Asynchronous corrections; add some percentage of correctionTarget 
			Vector2 fraction = (remainingCorrection) * Time.deltaTime / correctionTime;
			// Each frame applies deltaTime / correctionTime of what remains, so the correction
			// decays exponentially. For example, 0.016 / 0.3 is about 5% per frame.
			newPosition += fraction;
			remainingCorrection -= fraction;

			// Bump forward prediction
			newPosition += bump * Time.deltaTime;
			// Decays at the server's BumpRecovery rate to mirror PlayerMovement.
			bump = Vector2.Lerp(bump, Vector2.zero, Time.deltaTime * movement.BumpRecovery);

			// PositionBuffer expects exactly one write per frame.
			position.Buffer(newPosition);
		}

		#endregion
	}
}
