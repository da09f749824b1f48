/*
 * Keeps a ring of recent predicted positions for the local player on a client and draws the
 * transform a short, ping-scaled delay behind the newest one. Buffer is called once per frame with
 * the newest position; it stores the entry, reads back the position from bufferTime seconds ago by
 * interpolating between the two entries around that time, and eases the transform toward it.
 */
using Assets.Scripts.Developer;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.PlayerRelated.Control
{
	public class PositionBuffer : MonoBehaviour
	{
		[SerializeField]
		private float maxEstimatedPing;

		[SerializeField]
		private float normalEstimatedPing;

		[SerializeField]
		private float bufferSizeSpeed;

		[SerializeField]
		private float pingMultiplier;

		[SerializeField]
		private float lerpSpeed;

		private BufferEntry[] buffer;

		/// <summary>
		/// The index of the next buffer slot to write to
		/// </summary>
		private int currentIndex = 0;

		public Vector2 CurrentBuffered { get; private set; }

		private float bufferTime;

		private float targetBufferTime;

		private int lastBufferFrame;

		private int arraySize;

		void Awake()
		{
			if (NetworkServer.active)
			{
				enabled = false;
				return;
			}
			GetComponent<Pinger>().OnAveragePing += AveragePingUpdated;
			const float maxUpdatesPerSecond = 60;
			// Enough slots for 60 entries per second over maxEstimatedPing seconds, e.g. 0.5 s
			// gives 30.
			arraySize = Mathf.CeilToInt(maxUpdatesPerSecond * maxEstimatedPing);
			bufferTime = normalEstimatedPing * pingMultiplier;
			targetBufferTime = bufferTime;
			CurrentBuffered = transform.position;
		}

		/// <summary>
		/// The delay follows the Pinger's average ping scaled by pingMultiplier, e.g. 0.08 s times
		/// 1.5 gives 0.12 s.
		/// </summary>
		private void AveragePingUpdated(float ping)
		{
			targetBufferTime = ping * pingMultiplier;
		}

		void Start()
		{
			if (!GetComponent<NetworkBehaviour>().isLocalPlayer)
			{
				enabled = false;
				return;
			}
			buffer = new BufferEntry[arraySize];
			lastBufferFrame = Time.frameCount;
			CurrentBuffered = transform.position;
		}

		public void Buffer(Vector2 position, bool replace = false)
		{
			// One call per frame is expected; replace lets a second call in the same frame, as for
			// a teleport, pass without the warning.
			int lastFrame = replace ? lastBufferFrame : (lastBufferFrame + 1);
			if (Time.frameCount != lastFrame)
				Debug.LogWarning("Wonky buffering! Should buffer every single frame!");
			lastBufferFrame = Time.frameCount;

			buffer[currentIndex] = new BufferEntry(position);
			CurrentBuffered = position;

			Debuffer();

			// The delay drifts toward its ping-based target at bufferSizeSpeed seconds per second
			// instead of jumping.
			bufferTime = Mathf.MoveTowards(bufferTime, targetBufferTime, Time.deltaTime * bufferSizeSpeed);

			// increment
			currentIndex++;
			if (currentIndex >= buffer.Length)
				currentIndex = 0;
		}

		private void Debuffer()
		{
			float debufferTime = Time.time - bufferTime;

			int currentCheck = currentIndex;
			// Walks back from the entry just written until one is stamped at or before
			// debufferTime, stopping after a full lap of the ring.
			while (Get(currentCheck).Time > debufferTime)
			{
				if (currentIndex - (currentCheck - 1) > buffer.Length)
				{
					Debug.LogWarning("Search failed!");

					break;
				}
				currentCheck--;
			}

			BufferEntry before = Get(currentCheck);
			BufferEntry after = Get(currentCheck + 1);

			// InverseLerp clamps to 0..1; e.g. entries at 4.89 and 4.906 with debufferTime 4.9
			// give 0.625.
			float remaining = Mathf.InverseLerp(before.Time, after.Time, debufferTime);

			Vector2 unbuffered = Vector2.Lerp(before.Position, after.Position, remaining);

			transform.position = Vector3.Lerp(transform.position, unbuffered, lerpSpeed * Time.deltaTime);
		}

		private BufferEntry Get(int index)
		{
			return buffer[Mod(index, arraySize)];
		}

		/// <summary>
		/// Result is never negative, e.g. Mod(-1, 30) is 29, so stepping back past slot 0 wraps to
		/// the end.
		/// </summary>
		private int Mod(int x, int m)
		{
			int r = x % m;
			return r < 0 ? r + m : r;
		}

		private struct BufferEntry
		{
			public readonly Vector2 Position;
			public readonly float Time;

			public BufferEntry(Vector2 position)
			{
				Position = position;
				Time = UnityEngine.Time.time;
			}
		}
	}
}
