using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Control
{
	public class NetworkPlayerInput : NetworkBehaviour
	{
		[SerializeField]
		private float sendInterval;

		[SerializeField]
		private float maximumDotToSend;

		[SerializeField]
		private float minimumMagDeltaToSend;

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
	}
}
