/*
 * Runs only for the local player's client. Once the send time has passed, it compares
 * PlayerInput's direction with the last vector sent. On a large enough turn or length change, it
 * numbers the input, records it in MovementInputHistory and sends it by command with its id.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Control
{
	// Sends the local player's input to the server when it changes enough; raises it there
	public class NetworkPlayerInput : NetworkBehaviour
	{
		[SerializeField]
		private float sendInterval;

		[SerializeField]
		private float maximumDotToSend;

		[SerializeField]
		private float minimumMagDeltaToSend;

		[SerializeField]
		private PlayerInput playerInput;

		[SerializeField]
		private MovementInputHistory history;

		private Vector2 lastSent;

		private float nextSendTime;

		private uint currentId;

		public event Action<Vector2, uint> OnInputReceived;

		public float SendInterval
		{
			get { return sendInterval; }
			set { sendInterval = value; }
		}

		public float MaximumDotToSend
		{
			get { return maximumDotToSend; }
			set { maximumDotToSend = value; }
		}

		public float MinimumMagDeltaToSend
		{
			get { return minimumMagDeltaToSend; }
			set { minimumMagDeltaToSend = value; }
		}

		[ClientCallback]
		private void Update()
		{
			if (!isLocalPlayer || Time.time < nextSendTime)
				return;

			Vector2 input = playerInput.CurrentDirection;
			// When lastSent is zero, its normalized vector is zero and the dot is 0, so any
			// non-zero input counts as turned.
			bool turned = input != lastSent && Vector2.Dot(input.normalized, lastSent.normalized) < maximumDotToSend;
			if (!turned && Mathf.Abs(input.magnitude - lastSent.magnitude) <= minimumMagDeltaToSend)
				return;

			// The interval starts only on a send; unchanged input is checked again every frame.
			nextSendTime = Time.time + sendInterval;
			lastSent = input;
			// Ids start at 1, matching MovementInputHistory, which stores id N at index N minus 1.
			currentId++;
			history.Add(new MovementInput { sent = true, time = Time.time, id = currentId, inputVector = input });
			CmdInput(input, currentId);
		}

		[Command]
		private void CmdInput(Vector2 input, uint id)
		{
			if (OnInputReceived != null)
				OnInputReceived(input, id);
		}
	}
}
