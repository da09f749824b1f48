using UnityEngine;

namespace Assets.Scripts.PlayerRelated.Control
{
	public class PlayerInput : MonoBehaviour
	{
		public Vector2 CurrentDirection { get; private set; }

		public Vector2 CurrentAimDirection { get; private set; }

		public void SetFreeze(bool freeze)
		{
		}
	}
}
