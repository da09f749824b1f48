/*
 * Recolours a particle system's colour-over-lifetime to the root player's colour, reapplying it
 * whenever the colour changes while enabled.
 */
using Assets.Scripts.Effects;
using UnityEngine;

namespace Assets.Scripts.PlayerRelated.Equipment.Colour
{
	public class ParticleColourSetter : MonoBehaviour
	{
		private ParticleSystem particles;

		private PlayerColours colours;

		private void OnColourChanged(Color newColour)
		{
			var colorOverLifetimeModule = particles.colorOverLifetime;

			Gradient grad = new Gradient();
			// The gradient fades from the full colour, opaque, to half its RGB, fully transparent,
			// by the end of each particle's life.
			grad.SetKeys(new GradientColorKey[]
				{
					new GradientColorKey(newColour, 0),
					new GradientColorKey(newColour * 0.5f, 1)
				},
				new GradientAlphaKey[]
				{
					new GradientAlphaKey(1f, 0),
					new GradientAlphaKey(0, 1.0f)
				});

			ParticleSystem.MinMaxGradient minMaxGradient = new ParticleSystem.MinMaxGradient(grad);
			colorOverLifetimeModule.color = minMaxGradient;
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

		/// <summary>
		/// References are fetched here because OnEnable, which runs after Awake, uses them.
		/// </summary>
		void Awake()
		{
			particles = GetComponent<ParticleSystem>();
			colours = transform.root.GetComponent<PlayerColours>();
		}
	}
}
