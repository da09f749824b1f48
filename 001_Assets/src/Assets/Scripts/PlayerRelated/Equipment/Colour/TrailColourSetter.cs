/*
 * Tints a trail renderer with the root player's colour at half alpha, reapplying it on every
 * colour change while enabled.
 */
using Assets.Scripts.Effects;
using UnityEngine;

namespace Assets.Scripts.PlayerRelated.Equipment.Colour
{
	public class TrailColourSetter : MonoBehaviour
	{
		private TrailRenderer rend;

		private PlayerColours colours;

		private void OnColourChanged(Color newColour)
		{
			// Copies the first shared material so the tint lands on this trail's own material,
			// through the _TintColor shader property.
			var newMat = new Material(rend.sharedMaterials[0]);
			newMat.SetColor("_TintColor", new Color(newColour.r, newColour.g, newColour.b, 0.5f));
			rend.material = newMat;
		}

		void OnEnable()
		{
			colours.OnColourChanged += OnColourChanged;
			OnColourChanged(colours.GetPlayersColor());
		}

		void OnDisable()
		{
			colours.OnColourChanged -= OnColourChanged;
		}

		void Awake()
		{
			rend = GetComponent<TrailRenderer>();
			colours = transform.root.GetComponent<PlayerColours>();
		}
	}
}
