/*
 * Caches the SpriteRenderer and the root PlayerColours, and on enable hands the renderer to
 * PlayerColours.RegisterImage; OnColourChanged itself only sets the renderer colour.
 */
using Assets.Scripts.Effects;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.PlayerRelated.Equipment.Colour
{
	public class SpriteColourSetter : MonoBehaviour
	{
		private SpriteRenderer rend;

		private PlayerColours colours;

		private void OnColourChanged(Color newColour)
		{
			rend.color = newColour;
		}

		void OnEnable()
		{
			colours.RegisterImage(rend);
		}

		void OnDisable()
		{
			colours.OnColourChanged -= OnColourChanged;
		}

		void Awake()
		{
			rend = GetComponent<SpriteRenderer>();
			colours = transform.root.GetComponent<PlayerColours>();
		}
	}
}
