using System;
using UnityEngine;

namespace Assets.Scripts.PlayerRelated.Control
{
	public class MovementInputHistory : MonoBehaviour
	{
		public event Action<MovementInput> OnInput;

		public MovementInput Latest { get; private set; }

		public MovementInput GetMove(uint id)
		{
			return Latest;
		}

		public MovementInput[] GetToLatest(uint id)
		{
			return new MovementInput[0];
		}
	}
}
