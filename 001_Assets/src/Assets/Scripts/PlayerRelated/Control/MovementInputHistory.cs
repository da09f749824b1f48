using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.PlayerRelated.Control
{
	// The inputs the local player sent to the server, by id (ids start at 1)
	public class MovementInputHistory : MonoBehaviour
	{
		public event Action<MovementInput> OnInput;

		private readonly List<MovementInput> inputs = new List<MovementInput>();

		public MovementInput Latest { get; private set; }

		public void Add(MovementInput input)
		{
			inputs.Add(input);
			Latest = input;
			if (OnInput != null)
				OnInput(input);
		}

		public MovementInput GetMove(uint id)
		{
			return id > 0 && id <= inputs.Count ? inputs[(int)id - 1] : new MovementInput();
		}

		// The inputs from this id to the latest, in order
		public MovementInput[] GetToLatest(uint id)
		{
			int start = (int)Math.Max(id, 1) - 1;
			return start < inputs.Count ? inputs.GetRange(start, inputs.Count - start).ToArray() : new MovementInput[0];
		}
	}
}
