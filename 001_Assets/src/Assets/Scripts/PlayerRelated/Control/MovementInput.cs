/*
 * One numbered movement input with its vector, time and sent flag.
 */
using UnityEngine;

namespace Assets.Scripts.PlayerRelated.Control
{
	public struct MovementInput
	{
		public bool sent;
		public float time;
		public uint id;
		public Vector2 inputVector;
	}
}
